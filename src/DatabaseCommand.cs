using System;
using System.Data.SQLite;

/// <summary>
/// One SQL command; values are always passed as parameters.
/// </summary>
public class DatabaseCommand : IDisposable
{
    private readonly SQLiteCommand command;

    public DatabaseCommand(SQLiteConnection connection, string sql, params object[] values)
    {
        command = new SQLiteCommand(sql, connection);
        if (values != null)
        {
            foreach (object value in values)
            {
                command.Parameters.Add(new SQLiteParameter { Value = value ?? DBNull.Value });
            }
        }
    }

    public int ExecuteNonQuery()
    {
        return command.ExecuteNonQuery();
    }

    public SQLiteDataReader Read()
    {
        return command.ExecuteReader();
    }

    public object ExecuteScalar()
    {
        return command.ExecuteScalar();
    }

    public void Dispose()
    {
        command.Dispose();
    }
}
