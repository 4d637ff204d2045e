/*
 * Base of the result envelopes; its public errors field is written to JSON alongside their
 * content.
 */
using System.Collections.Generic;

namespace WindnTrees.Abstraction.Core.Results
{
    public abstract class Result<T>
    {
        public List<ErrorObject> errors;
    }
}
