// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Windows.Forms;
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

// The contractor's bank accounts to pick one from; loading and showing them is left to a later issue.
public class AccountsLinkForm : Form
{
    public AccountsLinkForm(CIdentifier contractorId, object arg2, bool arg3, bool editable)
    {
        this.ContractorId = contractorId;
        this.Editable = editable;
        this.Text = "Rachunki bankowe kontrahenta";
    }

    public CIdentifier ContractorId { get; }
    public bool Editable { get; }
    public LinkedBankAccount SelectedAccount { get; set; }
}
