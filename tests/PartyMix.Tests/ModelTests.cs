/*
 * Tests the model types: Song flag and path handling, and SongList and Project equality, cloning,
 * clearing and JSON round trips. SongAt waits for the Song's Type change notification after
 * setting FilePath. Playlist builds a two-song list used as the baseline that changed clones are
 * compared against.
 */
using System.Text.Json;
using PartyMix.Model;
using Xunit;

namespace PartyMix.Tests;

public class ModelTests
{
    [Fact]
    public void LockedAndAlarmedExcludeEachOther()
    {
        // Whichever flag is set second loses, so setting one clears the other whatever the order.
        var locked = new Song { Locked = true };
        locked.Alarmed = true;
        var alarmed = new Song { Alarmed = true };
        alarmed.Locked = true;

        Assert.True(locked.Locked);
        Assert.False(locked.Alarmed);
        Assert.True(alarmed.Alarmed);
        Assert.False(alarmed.Locked);
    }

    private static Song SongAt(string filePath)
    {
        var song = new Song();
        var typed = new TaskCompletionSource();
        // The handler is attached before FilePath is set, so a notification raised inside the
        // setter is not missed. Waiting up to five seconds also allows for one raised later.
        song.PropertyChanged += (_, e) => { if (e.PropertyName == "Type") typed.TrySetResult(); };
        song.FilePath = filePath;
        Assert.True(typed.Task.Wait(TimeSpan.FromSeconds(5)), "FilePath never set the media type");
        return song;
    }

    [Fact]
    public void FilePathSetsSourceTypeAndExistence()
    {
        // The upper-case .MP4 extension still gives Video, and a missing file stays Local with
        // FileExists false.
        var missingVideo = SongAt(Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid():N}.MP4"));
        Assert.Equal(Song.MediaType.Video, missingVideo.Type);
        Assert.Equal(Song.SongSource.Local, missingVideo.Source);
        Assert.False(missingVideo.FileExists);

        var web = SongAt("https://www.youtube.com/watch?v=abcdefghijk");
        Assert.Equal(Song.SongSource.YouTube, web.Source);
        Assert.Equal(Song.MediaType.Video, web.Type);

        // GetTempFileName creates an empty .tmp file, so the path exists but has no media
        // extension; a Type notification is still expected, with the value Undefined.
        string file = Path.GetTempFileName();
        var unknown = SongAt(file);
        Assert.True(unknown.FileExists);
        Assert.Equal(Song.MediaType.Undefined, unknown.Type);
        File.Delete(file);
    }

    private static SongList Playlist()
    {
        // Name is not set here; the test expects it to come from FullPath without the folder or
        // extension.
        var list = new SongList { Id = "7", FullPath = "/lists/Party.pml", IsPrivate = false };
        list.Songs.Add(new Song { Code = "AAAAAA", No = 1, Artist = "Abba", Title = "SOS", Year = "1975", Album = "ABBA" });
        list.Songs.Add(new Song { Code = "BBBBBB", No = 2, Artist = "Queen", Title = "Bicycle", GroupedCodes = ["AAAAAA"] });
        return list;
    }

    [Fact]
    public void SongListEqualsNoticesMovesAndPrivacyAndCloneEqualsSource()
    {
        var list = Playlist();
        Assert.True(list.Clone().Equals(list));
        Assert.Equal("Party", list.Name);
        var copied = list.Clone().Songs[0];
        // Year and Album are checked because a clone has to keep them even though they are set
        // only on the first song.
        Assert.Equal(("1975", "ABBA"), (copied.Year, copied.Album));

        var moved = list.Clone();
        // Equality depends on song order: the same two songs, swapped, do not compare equal.
        moved.Songs.Move(0, 1);
        Assert.False(moved.Equals(list));

        var hidden = list.Clone();
        hidden.IsPrivate = true;
        Assert.False(hidden.Equals(list));
    }

    [Fact]
    public void SongListClearResetsAllButPlaytimeVisibility()
    {
        var list = Playlist();
        list.IsPrivate = true;
        list.IsPlaytimeVisible = false;
        list.Status = BaseSongList.ListStatus.Published;

        // Clear resets the list's content, identity, privacy and status, but leaves
        // IsPlaytimeVisible as it was, so false remains false.
        list.Clear();

        Assert.Empty(list.Songs);
        Assert.True(list.IsClear);
        Assert.Equal(string.Empty, list.Id);
        Assert.False(list.IsPrivate);
        Assert.Equal(BaseSongList.ListStatus.New, list.Status);
        Assert.False(list.IsPlaytimeVisible);
    }

    [Fact]
    public void ProjectRoundTripsThroughJsonAndNoticesAddedPlaylist()
    {
        var project = new Project { Name = "Wedding", FullPath = "/lists/Wedding.pmp", Status = Project.ProjectStatus.Saved };
        project.ProjectSongList.Add(new ProjectSongList { FullPath = "/lists/Dinner.pml", Start = new DateTime(2026, 6, 1, 18, 0, 0), End = new DateTime(2026, 6, 1, 20, 0, 0) });
        project.ProjectSongList.Add(new ProjectSongList { FullPath = "/lists/Dance.pml", Start = new DateTime(2026, 6, 1, 20, 0, 0), End = new DateTime(2026, 6, 2, 2, 0, 0) });

        // Equal after a JSON round trip means every compared member, including Status and the
        // timestamps, survives serialization.
        var read = JsonSerializer.Deserialize<Project>(JsonSerializer.Serialize(project))!;

        Assert.True(read.Equals(project));
        Assert.Equal(["Dinner", "Dance"], read.ProjectSongList.Select(p => p.Name));
        // The Dance end time falls on the next day and must come back unchanged.
        Assert.Equal(new DateTime(2026, 6, 2, 2, 0, 0), read.ProjectSongList[1].End);
        Assert.Equal(Project.ProjectStatus.Saved, read.Status);

        var grown = project.Clone();
        Assert.True(grown.Equals(project));
        // The clone starts equal, then differs after an addition, so its playlist collection is
        // separate from the source's.
        grown.ProjectSongList.Add(new ProjectSongList { FullPath = "/lists/Late.pml" });
        Assert.False(grown.Equals(project));
    }
}
