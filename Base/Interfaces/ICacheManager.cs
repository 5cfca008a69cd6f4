namespace LansaLin.Base.Interfaces
{
    /// <summary>
    /// Менеджер кеша
    /// </summary>
    public interface ICacheManager
    {
        /// <summary>
        /// Собрать новый контейнер кеша и заменить им текущий
        /// </summary>
        bool TryCreateNewContainer(out string message);
    }
}
