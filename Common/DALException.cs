using System;
using System.Data;

namespace Common
{
    /// <summary>A failure of the data-access layer, carrying the DataSet that was being saved or read.</summary>
    public class DALException : Exception
    {
        public DataSet DataSet { get; private set; }

        public DALException(string message, Exception innerException, DataSet ds)
            : base(message, innerException)
        {
            DataSet = ds;
        }
    }
}
