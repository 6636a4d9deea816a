// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Linq;
using System.Windows.Forms;
using Host.Services;
using Lorvomex.Common.Defs;

namespace Lorvomex.Common.Subjects.UI;

public class LinkedBankAccount
{
    public CIdentifier Id { get; set; }
    public string AccountNo { get; set; }
    public bool Electronic { get; set; }
    public bool Active { get; set; }
    public bool VatAccount { get; set; }
    public bool WhiteList { get; set; }
    public DateTime? WhiteListDate { get; set; }
}

// The contractor's bank accounts (SSCommon.STContractorBankAccounts) to pick one from.
public class AccountsLinkForm : Form
{
    private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

    public AccountsLinkForm(CIdentifier contractorId, object arg2, bool arg3, bool editable)
    {
        this.ContractorId = contractorId;
        this.Editable = editable;
        this.Text = "Rachunki bankowe kontrahenta";
        this.Width = 760;
        this.Height = 360;
        this.StartPosition = FormStartPosition.CenterParent;
        foreach (var column in new[] { "Numer rachunku", "Elektroniczny", "Aktywny", "VAT", "Biała lista", "Data sprawdzenia" })
            list.Columns.Add(column, column == "Numer rachunku" ? 250 : 90);
        foreach (var a in HostDb.Read("SELECT id, Guid, AccountNo, IsElectronic, IsActive, IsVatAccount, WhiteList, WhiteListDate FROM SSCommon.STContractorBankAccounts WHERE ContractorId = @id ORDER BY id",
            r => new LinkedBankAccount { Id = new CIdentifier((int)r["id"], r["Guid"] as Guid? ?? Guid.Empty), AccountNo = (string)r["AccountNo"], Electronic = (bool)r["IsElectronic"],
                Active = (bool)r["IsActive"], VatAccount = (bool)r["IsVatAccount"], WhiteList = (bool)r["WhiteList"], WhiteListDate = r["WhiteListDate"] as DateTime? }, "@id", contractorId.IntId))
            list.Items.Add(new ListViewItem(new[] { a.AccountNo, YesNo(a.Electronic), YesNo(a.Active), YesNo(a.VatAccount), YesNo(a.WhiteList), a.WhiteListDate?.ToString("yyyy-MM-dd") ?? "" }) { Tag = a });
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        var cancel = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
        buttons.Controls.AddRange(new Control[] { cancel, ok });
        Controls.AddRange(new Control[] { list, buttons });
        AcceptButton = ok;
        CancelButton = cancel;
        list.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
        FormClosing += (s, e) => SelectedAccount = DialogResult == DialogResult.OK ? list.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.Tag as LinkedBankAccount : null;
    }

    public CIdentifier ContractorId { get; }
    public bool Editable { get; }
    public LinkedBankAccount SelectedAccount { get; set; }

    private static string YesNo(bool value) => value ? "Tak" : "Nie";
}
