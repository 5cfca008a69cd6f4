using EMC.Api.Base.Models.Shared.SatelliteData;

namespace LansaLin.Base.Models.Api.Request.Shared.Satellite
{
    /// <summary>
    /// Значения протокола. ProtocolContainer ЭМК пока без значений, поэтому приведения
    /// лишь сохраняют null как null.
    /// </summary>
    public class ProtocolContainerAdapter
    {
        public static explicit operator ProtocolContainer(ProtocolContainerAdapter adapter)
            => adapter == null ? null : new ProtocolContainer();

        public static explicit operator ProtocolContainerAdapter(ProtocolContainer container)
            => container == null ? null : new ProtocolContainerAdapter();
    }
}
