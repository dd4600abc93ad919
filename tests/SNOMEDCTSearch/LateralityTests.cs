/*
 * Drives the Laterality dialog by its controls: checking a side and pressing Select closes it with
 * OK and puts that side's name, such as "Bilateral", in LateralityValue.
 */
using System.Windows.Forms;
using GalvoZa.SNOMEDCTSearch;
using Infragistics.Win.Misc;
using Xunit;

namespace Tests.SNOMEDCTSearch
{
    public class LateralityTests
    {
        [Fact]
        public void SelectReturnsTheChosenSide()
        {
            var dialog = new Laterality();
            var result = Ui.ShowDialog(dialog, f =>
            {
                Ui.Find<RadioButton>(f, "radBilateral").Checked = true;
                Ui.Find<UltraButton>(f, "ubtnSelect").PerformClick();
            });
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("Bilateral", dialog.LateralityValue);
        }

        [Fact]
        public void CancelLeavesTheValueUnset()
        {
            var dialog = new Laterality();
            var result = Ui.ShowDialog(dialog, f =>
            {
                // Left is checked before Cancel, so the null value at the end shows that Cancel
                // drops a side that was already chosen, not just one never picked.
                Ui.Find<RadioButton>(f, "radLeft").Checked = true;
                Ui.Find<UltraButton>(f, "ubtnCancel").PerformClick();
            });
            Assert.Equal(DialogResult.Cancel, result);
            Assert.Null(dialog.LateralityValue);
        }
    }
}
