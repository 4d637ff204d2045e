/*
 * Single-object envelope; content is typed object so any value, including a FlexObject, can be
 * returned, with errors null unless passed.
 */
using System.Collections.Generic;

namespace WindnTrees.Abstraction.Core.Results
{
    public class ResultObject<T> : Result<T>
    {
        public object content { get; set; }

        public ResultObject()
        {
        }

        public ResultObject(object content)
        {
            this.content = content;
        }

        public ResultObject(object content, List<ErrorObject> errors)
        {
            this.content = content;
            this.errors = errors;
        }
    }
}
