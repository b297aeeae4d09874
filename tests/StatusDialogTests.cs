/*
 * Tests drive the status dialog only through its StatusDialogByLisp entry points. They read the
 * open StatusWindow's step list and current-step label to follow step results, closing and
 * reopening.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AcObjectExtensions;
using AcObjectExtensions.StatusDialog;
using Xunit;

namespace AcBlockLayerByAttributWert.Tests
{
    public class StatusDialogTests
    {
        private static StatusWindow Fenster()
        {
            return Application.OpenForms.OfType<StatusWindow>().Single();
        }

        /// <summary>
        /// Each list row becomes its text plus image index, the rows are joined by commas, and then
        /// "|" and the current-step label are added. Four untouched steps give
        /// "Eins0,Zwei0,Drei0,Vier0|Eins".
        /// </summary>
        private static string Zustand(StatusWindow _Fenster)
        {
            ListView _Liste = (ListView)_Fenster.Controls.Find("_lvSchritte", true)[0];
            return string.Join(",", _Liste.Items.Cast<ListViewItem>().Select(_i => _i.Text + _i.ImageIndex)) + "|" + _Fenster.Controls.Find("_lblAktuell", true)[0].Text;
        }

        [Fact]
        public void StatusDialog_SchritteErledigtFehlgeschlagenAbschliessenSchliessen()
        {
            Host.NeueZeichnung();
            Assert.True(StatusDialogByLisp.SD_Initialize(new List<string>() { "Eins", "Zwei" }));
            Assert.True(StatusDialogByLisp.SD_AddItem(new List<string>() { "Drei", "Vier" }));
            StatusWindow _Fenster = Fenster();
            Assert.True(_Fenster.Visible);
            Assert.Equal("Eins0,Zwei0,Drei0,Vier0|Eins", Zustand(_Fenster));

            // PerformStep(false) gives the current row image 1, and PerformStep(true) gives the
            // next row image 2. After both calls the label moves on to "Drei".
            Assert.True(StatusDialogByLisp.SD_PerformStep(false));
            Assert.True(StatusDialogByLisp.SD_PerformStep(true));
            Assert.Equal("Eins1,Zwei2,Drei0,Vier0|Drei", Zustand(_Fenster));

            // Close(false) gives every remaining row image 1 and clears the label, but the window
            // stays open. Only Close(true) disposes it.
            Assert.True(StatusDialogByLisp.SD_Close(false));
            Assert.Equal("Eins1,Zwei2,Drei1,Vier1|", Zustand(_Fenster));
            Assert.False(_Fenster.IsDisposed);

            Assert.True(StatusDialogByLisp.SD_Close(true));
            Assert.True(_Fenster.IsDisposed);
        }

        [Fact]
        public void StatusDialog_OhneOffenenDialog()
        {
            Host.NeueZeichnung();
            Assert.True(StatusDialogByLisp.SD_Initialize("Fenster", "Titel", "Reiter"));
            StatusDialogByLisp.SD_Close(true);

            // With no dialog open, PerformStep and Close(false) both return false.
            Assert.False(StatusDialogByLisp.SD_PerformStep(false));
            Assert.False(StatusDialogByLisp.SD_Close(false));

            // AddItem with no dialog open opens a new one that lists only the new item.
            Assert.True(StatusDialogByLisp.SD_AddItem("Neu"));
            Assert.Equal("Neu0|Neu", Zustand(Fenster()));
            StatusDialogByLisp.SD_Close(true);
        }
    }
}
