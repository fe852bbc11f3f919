using System.Collections.Generic;

namespace GALREVAN.Framework.Business
{
    /// <summary>
    /// The records a query found.
    /// </summary>
    public class QueryResult<T>
    {
        public List<T> Content { get; set; } = new();
    }
}
