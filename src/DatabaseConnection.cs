using System;
using System.Data.SQLite;

/// <summary>
/// An open SQLite database file.
/// </summary>
public class DatabaseConnection : IDisposable
{
    private readonly SQLiteConnection connection;

    public DatabaseConnection(string path, bool readOnly)
    {
        var builder = new SQLiteConnectionStringBuilder
        {
            DataSource = path,
            ReadOnly = readOnly,
            FailIfMissing = readOnly,
            // Seconds a command waits for another writer's lock on the file.
            DefaultTimeout = 30
        };
        connection = new SQLiteConnection(builder.ConnectionString);
        connection.Open();
    }

    public SQLiteConnection Connection
    {
        get { return connection; }
    }

    public SQLiteTransaction BeginTransaction()
    {
        return connection.BeginTransaction();
    }

    /// <summary>
    /// A command whose positional parameters (?) take the given values in order.
    /// </summary>
    public DatabaseCommand Command(string sql, params object[] values)
    {
        return new DatabaseCommand(connection, sql, values);
    }

    public void Close()
    {
        connection.Close();
    }

    public void Dispose()
    {
        connection.Dispose();
    }
}
