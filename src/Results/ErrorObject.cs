/*
 * One error entry in a result envelope: the field it concerns and its message, serialized as field
 * and defaultMessage.
 */
namespace WindnTrees.Abstraction.Core.Results
{
    public class ErrorObject
    {
        public string field { get; set; }
        public string defaultMessage { get; set; }

        public ErrorObject() { }

        public ErrorObject(string field, string message) {
            this.field = field;
            this.defaultMessage = message;
        }
    }
}
