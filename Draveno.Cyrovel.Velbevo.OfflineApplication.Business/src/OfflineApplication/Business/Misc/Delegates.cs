namespace OfflineApplication.Business.Misc
{
    /// <summary>
    /// хранит определения делегатов Action и Func
    /// </summary>
    public static class Delegates
    {
        /// <summary>
        /// аналогичен стандартному делегату Action с количеством параметров 0
        /// </summary>
        public delegate void Action();

        /// <summary>
        /// аналогичен стандартному делегату Action с количеством параметров 1
        /// </summary>
        public delegate void Action<T>(T t);

        /// <summary>
        /// аналогичен стандартному делегату Action с количеством параметров 2
        /// </summary>
        public delegate void Action<T, U>(T t, U u);

        /// <summary>
        /// аналогичен стандартному делегату Action с количеством параметров 3
        /// </summary>
        public delegate void Action<T, U, V>(T t, U u, V v);

        /// <summary>
        /// аналогичен стандартному делегату Func с количеством параметров 0
        /// </summary>
        public delegate TResult Func<TResult>();

        /// <summary>
        /// аналогичен стандартному делегату Func с количеством параметров 1
        /// </summary>
        public delegate TResult Func<T, TResult>(T t);

        /// <summary>
        /// аналогичен стандартному делегату Func с количеством параметров 2
        /// </summary>
        public delegate TResult Func<T, U, TResult>(T t, U u);

        /// <summary>
        /// аналогичен стандартному делегату Func с количеством параметров 3
        /// </summary>
        public delegate TResult Func<T, U, V, TResult>(T t, U u, V v);

        /// <summary>
        /// аналогичен стандартному делегату Func с количеством параметров 4
        /// </summary>
        public delegate TResult Func<T, U, V, W, TResult>(T t, U u, V v, W w);
    }
}
