/*
 * Message box vocabulary: button sets, icons, possible results, and a callback that receives a box
 * id together with the chosen result.
 */
namespace Assets.Code
{
    enum MessageBoxButtons
    {
        OK,
        YesNo,
        OKCancel,
        AbortRetryCancel
    }

    enum MessageBoxIcon
    {
        None,
        Attention,
        Warning,
        Error,
        Question
    }

    enum MessageBoxResult
    {
        OK,
        Cancel,
        Yes,
        No,
        Abort,
        Retry
    }

    delegate void MessageBoxCallback(string id, MessageBoxResult result);
}
