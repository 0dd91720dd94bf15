/*
 * Builds a ProgressBarForm without showing it and checks that it is topmost, has a fixed
 * tool-window border and a 123 by 10 client area, and that its bar starts at 65.
 */
using System.Drawing;
using System.Windows.Forms;
using MessageBoxDemo;
using Xunit;

namespace Program.Tests
{
    public class ProgressBarFormTests
    {
        [Fact]
        public void FormComesUpTopMostAsFixedToolWindowWithItsBar()
        {
            using (var form = new ProgressBarForm())
            {
                Assert.True(form.TopMost);
                Assert.Equal(FormBorderStyle.FixedToolWindow, form.FormBorderStyle);
                Assert.Equal(new Size(123, 10), form.ClientSize);
                Assert.Equal(65, form.progressBar1.Value);
            }
        }
    }
}
