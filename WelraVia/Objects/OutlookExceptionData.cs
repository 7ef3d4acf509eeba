namespace WelraVia.Objects
{
    /// <summary>
    /// An exception that the add-in caught and sends to the program's crash reports.
    /// </summary>
    public class OutlookExceptionData
    {
        /// <summary>
        /// The exception's type name.
        /// </summary>
        public string ExType { get; set; }

        /// <summary>
        /// The exception's message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The exception's stack trace.
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// The exception's ToString().
        /// </summary>
        public string ExToString { get; set; }

        /// <summary>
        /// The exception's source.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// The exception's HRESULT.
        /// </summary>
        public int HResult { get; set; }
    }
}
