/*
 * Statement filter choices; All is zero, so it is the default value.
 */
namespace RENVENIA.ViewModels.Dialogs;

public enum StatementFilter
{
    All = 0,
    Refusal,
    Cancellation,
}
