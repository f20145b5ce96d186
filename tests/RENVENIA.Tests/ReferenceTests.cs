/*
 * These tests check the small lookup repositories against the reset schema: reception schedule
 * slots, student status items, sections, events, faculties, social categories and social works.
 * Most tests insert rows out of the expected order, so the assertions fix the sort each repository
 * applies. They also fix how NULL columns come back: as null, as an empty string or as a default.
 */
namespace RENVENIA.Tests;

public class ReferenceTests : DbTest
{
    [Fact]
    public void ReceptionSlot_SetThenReadNamesAndIds()
    {
        // This adds a second employee so that one slot can hold two people.
        Exec("INSERT INTO Employees (IDEmployee, FIO) VALUES (2, 'Абрамов')");
        var repo = new MySqlReceptionRepository(Cs);
        // Judging by the reads below, the first argument picks the schedule, the next two pick the
        // slot, and the last two are employee ids.
        repo.SetSlot(1, 3, 9, 1, 2);
        repo.SetSlot(2, 3, 9, 2, 2);
        // Names come back in alphabetical order while ids come back ascending, so the two lists
        // cannot be paired by position.
        Assert.Equal(["Абрамов", "Администратор"], repo.GetSchedule(1)[3, 9]);
        Assert.Equal([1, 2], repo.GetScheduleIds(1)[3, 9]);
        Assert.Equal([2], repo.GetScheduleIds(2)[3, 9]);
        // A null first id clears that place and leaves only employee 2 in the slot.
        repo.SetSlot(1, 3, 9, null, 2);
        Assert.Equal([2], repo.GetScheduleIds(1)[3, 9]);
        // A slot that was never set reads back as an empty list rather than null.
        Assert.Empty(repo.GetSchedule(1)[3, 8]);
    }

    [Fact]
    public void StudentStatuses_InsertUpdateInOrderDelete()
    {
        var repo = new MySqlStudentStatusRepository(Cs);
        // These items are inserted with descending SortOrder, so GetAll has to sort them. An item
        // without an Id is inserted as a new row.
        repo.Save(new StudentStatusItem { StatusType = "academic", Title = "Отчислен", SortOrder = 2 });
        repo.Save(new StudentStatusItem { StatusType = "academic", Title = "Обучается", SortOrder = 1 });
        repo.Save(new StudentStatusItem { StatusType = "financial", Title = "Бюджет" });
        // The first item being the academic one with order 1 shows that the financial item, which
        // keeps its default order, is not placed first.
        var first = repo.GetAll()[0];
        Assert.Equal("Обучается", first.Title);
        // Passing an existing Id updates that row, and its new order of 3 moves it after
        // "Отчислен".
        repo.Save(new StudentStatusItem { Id = first.Id, StatusType = "academic", Title = "Академ", SortOrder = 3 });
        Assert.Equal(["Отчислен", "Академ"], repo.GetTitles("academic"));
        repo.Delete(first.Id);
        Assert.Equal(["Отчислен"], repo.GetTitles("academic"));
        // Delete removes only that one item, leaving two.
        Assert.Equal(2, repo.GetAll().Count);
    }

    [Fact]
    public void Sections_ById()
    {
        // Id 2 is inserted first, so the result shows that sections are ordered by id.
        AddSection(2, "Путёвки");
        AddSection(1, "Соцподдержка");
        Assert.Equal(["Соцподдержка", "Путёвки"], new MySqlSectionRepository(Cs).GetAllSections().Select(s => s.Title));
    }

    [Fact]
    public void EventsOfSection_NewestFirst()
    {
        AddEvent(1, "Старое", new DateTime(2025, 1, 10));
        AddEvent(2, "Новое", new DateTime(2025, 2, 10));
        // This event belongs to section 2, so it must not appear in section 1's list.
        AddEvent(3, "Чужое", new DateTime(2025, 3, 10), section: 2);
        var list = new MySqlEventRepository(Cs).GetEventsBySection(1);
        Assert.Equal(["Новое", "Старое"], list.Select(e => e.TitleEvent));
        Assert.Equal(new DateTime(2025, 2, 10), list[0].DateOfEvent);
    }

    [Fact]
    public void Faculties_ByTitle()
    {
        // Faculties are ordered by title, and a NULL Dean must still load.
        Exec("INSERT INTO Faculty (Title, Dean) VALUES ('ФМ', NULL), ('ИТ', 'Петров')");
        Assert.Equal(["ИТ", "ФМ"], new MySqlFacultyRepository(Cs).GetAllFaculties().Select(f => f.Title));
    }

    [Fact]
    public void SocialCategories_VisibleByPriorityThenTitle_PlusTheKeptOne()
    {
        Exec(@"INSERT INTO SocialCategory (ID, Title, Priority, Point, Money, Visible) VALUES
               (1, 'Сироты', 1, 10, 5000.50, 1), (2, 'Инвалиды', 1, 8, NULL, 1),
               (3, 'Скрытая', 0, 1, NULL, 0), (4, 'Многодетные', 2, 5, NULL, 1)");
        var list = new MySqlSocialCategoryRepository(Cs).GetVisibleCategories();
        // Visible categories are ordered by Priority and then Title, and hidden category 3 is left
        // out. A NULL Money reads back as null, and 5000.50 keeps its decimal places.
        Assert.Equal(["Инвалиды", "Сироты", "Многодетные"], list.Select(c => c.Title));
        Assert.Equal([null, 5000.50m, null], list.Select(c => c.Money));
        // A statement being edited keeps its hidden category.
        Assert.Equal(["Скрытая", "Инвалиды", "Сироты", "Многодетные"], new MySqlSocialCategoryRepository(Cs).GetVisibleCategories(3).Select(c => c.Title));
    }

    [Fact]
    public void SocialWorks_AllByTitleWithBlankComment()
    {
        Exec(@"INSERT INTO SocialWork (ID, IDCat, Title, Point, Comment, OldSocialWork) VALUES
               (1, 1, 'Спорт', 3, NULL, 0), (2, 2, 'Волонтёрство', 5, 'Да', 1)");
        var list = new MySqlSocialWorkRepository(Cs).GetAllSocialWorks();
        // Works are ordered by title. OldSocialWork 1 reads back as true, and a NULL Comment reads
        // back as an empty string.
        Assert.Equal(["Волонтёрство", "Спорт"], list.Select(w => w.Title));
        Assert.Equal((5, true, ""), (list[0].Point, list[0].OldSocialWork, list[1].Comment));
    }
}
