/*
 * Describes a named span from Start to End with a method index and optional parameter data.
 */
namespace LansaLin.Core.Models.IdentificationLogic
{
    public class DataObject
    {
        public string Name { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public int MethodIndex { get; set; }
        public ParamData ParamData { get; set; }
    }
}
