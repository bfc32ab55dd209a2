/*
 * Callbacks a worker uses to send status text to the window and to report status changes, where
 * tag 2 makes FormThread close.
 */
namespace GetResource
{
    public interface IThreadServer
    {
        bool ShowProgress(string Info);
        void ThreadStatusChange(int nTag);
    }
}
