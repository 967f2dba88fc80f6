using System;

namespace BrineRen
{
    /// <summary>
    /// Thrown when a reading's date and time cannot be parsed
    /// </summary>
    public class InvalidDateException : Exception
    {
        /// <summary>
        /// The file-load handlers catch this type before Exception and show its message on its own.
        /// </summary>
        public InvalidDateException(string message) : base(message) { }
    }
}
