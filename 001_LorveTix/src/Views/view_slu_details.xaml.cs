/*
 * Shows one SLU record: the constructor keeps the record and the Loaded handler copies its fields
 * into the page's text boxes and checkbox. The record therefore has to be passed in before the
 * page loads, and later changes to it are not shown until the page loads again.
 */
using System.Windows;
using LorveTix.AppClasses;

namespace LorveTix.Views
{
    /// <summary>
    /// Interaction logic for view_slu_details.xaml
    /// </summary>
    public partial class view_slu_details : OPage
    {
        GARREVEL.SOLVEREX_SLUData current_slu;

        public view_slu_details(GARREVEL.SOLVEREX_SLUData slu)
        {
            InitializeComponent();
            current_slu = slu;
        }

        private void OPage_Loaded(object sender, RoutedEventArgs e)
        {
            tbx_slu.Text = current_slu.tpSluSerialNumber;
            tbx_role.Text = current_slu.tpSluRole;
            tbx_machine.Text = current_slu.machineDescription;
            tbx_serial.Text = current_slu.manufacturersAwpSerialNumber;
            tbx_ref.Text = current_slu.operatorMachineReference;
            tbx_connected.Text = current_slu.connected.ToString();
            tbx_last.Text = current_slu.lastConnect.ToString();
            // Each fee box is filled only when its value is present, otherwise it keeps its XAML
            // text; the value is divided by 100 and shown with two decimals, e.g. 250 shows as
            // 2.50.
            if (current_slu.awpDepositFeePctBp != null)
                tbx_deposit_fee.Text = string.Format("{0:0.00}", (double)current_slu.awpDepositFeePctBp / 100.00);
            if (current_slu.awpWithdrawalFeePctBp != null)
                tbx_withdrawal_fee.Text = string.Format("{0:0.00}", (double)current_slu.awpWithdrawalFeePctBp / 100.00);
            if (current_slu.sluDailyFeeAmount != null)
                tbx_daily_fee.Text = string.Format("{0:0.00}", (double)current_slu.sluDailyFeeAmount / 100.00);
            cb_update.IsChecked = current_slu.isSoftwareUpdateRequired;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
