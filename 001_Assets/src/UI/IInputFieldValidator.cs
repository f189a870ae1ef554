/*
 * Checks the text of a UI input field through validate.
 */
namespace Parkitect.UI
{
    public interface IInputFieldValidator
    {
        void validate(string text);
    }
}
