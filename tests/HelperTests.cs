using System.Globalization;
using System.Threading;
using Xunit;

namespace Telerik.DataAccess.Tests
{
    public class HelperTests
    {
        [Fact]
        public void LocalizedStringKeepsOneTextPerCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                string data = NolicsHelper.AddToLocalizedString(null, "Hello");
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                data = NolicsHelper.AddToLocalizedString(data, "Hallo");

                Assert.Equal("Hallo", NolicsHelper.ExtractFromLocalizedString(data));
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Assert.Equal("Hello", NolicsHelper.ExtractFromLocalizedString(data));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }
    }
}
