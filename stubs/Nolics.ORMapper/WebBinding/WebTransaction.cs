// Stand-in for the Nolics ORMapper library (which can't be had here): the web control that a page
// places to hold its transaction.
using System.Web.UI;

namespace Nolics.ORMapper.WebBinding
{
    public class WebTransaction : Control
    {
    }
}
