using System.Resources;
using System.Net.Mail;
using System.Windows.Forms;
using SevenZip;

internal sealed class AttachmentHelper
{
    public AttachmentHelper()
    {
    }
}
