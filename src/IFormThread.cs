/*
 * Contract through which FormThread gets its caption, images and prompt texts, learns whether work
 * is running, and asks for that work to stop.
 */
using System.Drawing;

namespace GetResource
{
    public interface IFormThread
    {
        string Caption
        {
            get;
        }
        Image StopPicture1
        {
            get;
        }
        Image StopPicture2
        {
            get;
        }
        Image BackImage
        {
            get;
        }
        bool IsWorking
        {
            get;
        }
        bool Stop();
        string StopClickedHint
        {
            get;
        }
        string CloseWindowHint
        {
            get;
        }
    }
}
