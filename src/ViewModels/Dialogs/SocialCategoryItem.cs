/*
 * Holds one SocialCategory row as read by SocialCategoryViewModel.Load, with NULL text turned into
 * empty strings and a NULL Money kept as null; ToString returns Title for list display.
 */
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
namespace RENVENIA.ViewModels.Dialogs;

public class SocialCategoryItem
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string FullTitle { get; set; } = "";
    public string Documents { get; set; } = "";
    public int Priority { get; set; }
    public int Point { get; set; }
    public decimal? Money { get; set; }
    public bool OldCategory { get; set; }
    public bool Visible { get; set; }
    public bool AllowMultiple { get; set; }
    public override string ToString() => Title;
}
