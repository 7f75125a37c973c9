/*
 * Test fixture access to the database that stubs/start.sh starts. Every statement opens its own
 * connection and passes values as @p0, @p1 … parameters in the order given. The scalar result is
 * returned, or the last inserted id when there is none. Ids for client contacts and types come
 * from a counter seeded above the largest ids already stored, so repeated runs never reuse one.
 * Helpers build users, hub preferences, channels with members and channel types, and can push a
 * notification's date into the past.
 */
using System;
using MySqlConnector;

namespace TALTETRA.Tests;

/// <summary>
/// Fixture rows for the database that stubs/start.sh starts, put in with parameters.
/// </summary>
public static class Db
{
    public const string ConnectionString = "Data Source=127.0.0.1;Port=3306;User Id=backend;Password=backend;Database=HubTest";

    /// <summary>
    /// The counter starts at the larger of the two stored maxima, or 0 for empty tables. With
    /// existing maxima of 40 and 57, the next ids handed out are 58, 59 and so on.
    /// </summary>
    private static int _nextId = (int)Exec("SELECT GREATEST((SELECT COALESCE(MAX(ClientContactId), 0) FROM Notifications.ClientContactNotification), " +
                                           "(SELECT COALESCE(MAX(ChannelTypeId), 0) FROM Notifications.ChannelType))");

    /// <summary>A client contact or type id that no earlier run used.</summary>
    public static int NewId() => System.Threading.Interlocked.Increment(ref _nextId);

    public static long Exec(string sql, params object[] values)
    {
        using var connection = new MySqlConnection(ConnectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        for (var i = 0; i < values.Length; i++)
        {
            command.Parameters.AddWithValue("@p" + i, values[i]);
        }
        var scalar = command.ExecuteScalar();
        // An INSERT returns no scalar, so the new row's id is returned instead. A COUNT returns
        // its number.
        return scalar is null or DBNull ? command.LastInsertedId : Convert.ToInt64(scalar);
    }

    public static int User(string email = null, string phone = null) =>
        (int)Exec("INSERT INTO dbo.Users (EmailAddress, CellPhone) VALUES (@p0, @p1)", email, phone);

    /// <summary>A preference for every day but skipDay, within the given hours (all day by default).</summary>
    public static void Prefer(int userId, int medium, DayOfWeek? skipDay = null, string start = "00:00:00", string end = "23:59:59")
    {
        // Positions 2–8 line up with the SendSunday…SendSaturday parameters.
        var values = new object[] { userId, medium, true, true, true, true, true, true, true, start, end };
        if (skipDay != null)
        {
            // DayOfWeek counts Sunday as 0, so Tuesday (2) clears index 4, which is SendTuesday.
            values[2 + (int)skipDay] = false;
        }
        Exec("INSERT INTO Notifications.Preference (UserId, NotificationMediumId, SendSunday, SendMonday, SendTuesday, SendWednesday, SendThursday, SendFriday, SendSaturday, AvailabilityStartTime, AvailabilityEndTime) " +
             "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)", values);
    }

    public static int Channel(params int[] userIds)
    {
        // With no userIds the channel has no members.
        var channelId = (int)Exec("INSERT INTO Notifications.Channel (Name, CreatedDate, CreatedBy) VALUES ('Test', UTC_TIMESTAMP(), 1)");
        foreach (var userId in userIds)
        {
            Exec("INSERT INTO Notifications.ChannelUser (NotificationChannelId, UserId) VALUES (@p0, @p1)", channelId, userId);
        }
        return channelId;
    }

    /// <summary>
    /// Table and column are written into the SQL text, and only the id is a parameter, so callers
    /// pass fixed names.
    /// </summary>
    public static long Count(string table, string column, int id) =>
        Exec($"SELECT COUNT(*) FROM Notifications.{table} WHERE {column} = @p0", id);

    public static int HubUser()
    {
        var userId = User();
        // Medium 1 with the default all-day, every-day window is what the tests treat as a hub
        // user.
        Prefer(userId, 1);
        return userId;
    }

    /// <summary>A new type id that sends to the channel.</summary>
    public static int TypeFor(int channelId)
    {
        var typeId = NewId();
        // The type id comes from the shared counter, not from the database, so it must be written
        // explicitly.
        Exec("INSERT INTO Notifications.ChannelType (ChannelTypeId, ChannelId) VALUES (@p0, @p1)", typeId, channelId);
        return typeId;
    }

    public static void MakeOld(int notificationId) =>
        Exec("UPDATE Notifications.Notification SET Date = @p0 WHERE NotificationId = @p1", new DateTime(2020, 1, 1), notificationId);
}
