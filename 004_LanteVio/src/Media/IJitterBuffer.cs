namespace LanteVio.Media
{
    /// <summary>
    /// Takes items with a timestamp and hands them back in timestamp order.
    /// </summary>
    public interface IJitterBuffer<T>
    {
        void Put(T data, long timeStamp);
        bool Get(out T data);
    }
}
