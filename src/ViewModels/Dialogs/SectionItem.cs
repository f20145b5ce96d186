/*
 * Plain data holder for one section: an integer Id, a display Title, a Documents string and a set
 * of independent yes/no flags. ToString returns Title, so a list or combo box bound to these items
 * shows the title text.
 */
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace RENVENIA.ViewModels.Dialogs;

public class SectionItem
{ 
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public bool SocialGrant { get; set; }
    public bool SocialCategory { get; set; }
    public bool SocialWork { get; set; }
    public bool AverageScore { get; set; }
    public bool CountTrip { get; set; }
    public bool CountRefusal { get; set; }
    public bool Course { get; set; }
    public bool SumPoint { get; set; }
    public bool BankAccountNumber { get; set; }
    public bool ListDean { get; set; }
    public bool ListAccountDepartment { get; set; }
    public bool ReTrip { get; set; }
    public bool MoneyCategory { get; set; }
    public string Documents { get; set; } = "";
    public override string ToString() => Title;
}
