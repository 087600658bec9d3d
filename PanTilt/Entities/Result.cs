/*
 * Wraps a success flag with an optional value. The single-argument constructor leaves Value at
 * default(T), such as null or 0.
 */
namespace PanTilt.Entities
{
    public class Result<T>
    {
        public Result(bool success) : this(success, default(T)) { }

        public Result(bool success, T value)
        {
            Success = success;
            Value = value;
        }

        public bool Success { get; set; }

        public T Value { get; set; }
    }
}
