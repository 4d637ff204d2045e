/*
 * Object envelope with a total count, used for flex lists where content is one FlexObject and
 * total is the repository's full match count; constructors without an error list leave errors
 * null.
 */
using System.Collections.Generic;

namespace WindnTrees.Abstraction.Core.Results
{
    public class ResultFlexObject<T> : ResultObject<T> where T : class
    {
        public long total { get; set; }

        public ResultFlexObject(object content) : base(content)
        {
            this.total = 0;
        }

        public ResultFlexObject(object content, long total) : base(content)
        {
            this.total = total;
        }

        public ResultFlexObject(object content, long total, List<ErrorObject> errors) : base(content, errors)
        {
            this.total = total;
        }
    }
}
