/*
 * List envelope: contents holds the current page of T, total the full count it belongs to, and
 * errors any failures. The constructors that take no total leave it at 0, and those without an
 * error list leave errors null.
 */
using System.Collections.Generic;

namespace WindnTrees.Abstraction.Core.Results
{
    public class ResultList<T> : Result<T>
    {
        public List<T> contents { get; set; }
        public long total { get; set; }

        public ResultList()
        {
            this.total = 0;
        }

        public ResultList(List<T> contents)
        {
            this.contents = contents;
        }

        public ResultList(List<T> contents, long total)
        {
            this.contents = contents;
            this.total = total;
        }

        public ResultList(List<T> contents, long total, List<ErrorObject> errors)
        {
            this.contents = contents;
            this.total = total;
            this.errors = errors;
        }
    }
}
