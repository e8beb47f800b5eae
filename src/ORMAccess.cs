/*
 * Keeps each stage's progress, play count and time in a SQLite file under persistentDataPath, one
 * User_Stage row per stage id. Each method opens its own connection, creates the table if it is
 * missing, runs one query and disposes the connection, so calls share no state and the file
 * appears on first use. Progress is stored as the int value of StageSelectManager.ProgressType and
 * time as text.
 */
using System.IO;
using SQLite;
using UnityEngine;

/// <summary>
/// プレイヤーのステージ進行
/// </summary>
public class User_Stage
{
    /// <summary>
    /// The stage id is the key, so inserting an existing id fails; MainManager checks GetUserStage
    /// first for that reason.
    /// </summary>
    [PrimaryKey]
    public int id { get; set; }
    public int category_id { get; set; }
    /// <summary>StageSelectManager.ProgressType</summary>
    public int progress { get; set; }
    public int playcount { get; set; }
    /// <summary>プレイ時間(秒)</summary>
    public string time { get; set; }
}

/// <summary>
/// persistentDataPathのSQLiteに保存するプレイヤーデータ
/// </summary>
public class ORMAccess : Singleton<ORMAccess>
{
    private const string DbFile = "user.db";

    private SQLiteConnection Open()
    {
        var db = new SQLiteConnection(Path.Combine(Application.persistentDataPath, DbFile));
        db.CreateTable<User_Stage>();
        return db;
    }

    public User_Stage GetUserStage(int id)
    {
        using (var db = Open())
        {
            // Find returns null when there is no row, which MainManager uses to choose between
            // inserting and updating.
            return db.Find<User_Stage>(id);
        }
    }

    public void InsertUserStage(int id, int categoryId, StageSelectManager.ProgressType progress, int playcount)
    {
        using (var db = Open())
        {
            // New rows start with their time as "0".
            db.Insert(new User_Stage { id = id, category_id = categoryId, progress = (int)progress, playcount = playcount, time = "0" });
        }
    }

    public void UpdateUserStagePlayCount(int id)
    {
        using (var db = Open())
        {
            // The count is raised inside SQL, so no read is needed first; an id with no row is
            // left unchanged.
            db.Execute("UPDATE User_Stage SET playcount = playcount + 1 WHERE id = ?", id);
        }
    }

    public void UpdateUserStageTime(int id, float time)
    {
        using (var db = Open())
        {
            db.Execute("UPDATE User_Stage SET time = ? WHERE id = ?", time.ToString(), id);
        }
    }

    public void UpdateClearUserStage(int id, int time, StageSelectManager.ProgressType progress)
    {
        using (var db = Open())
        {
            db.Execute("UPDATE User_Stage SET time = ?, progress = ? WHERE id = ?", time.ToString(), (int)progress, id);
        }
    }

    public void UpdateUserStageProgress(int id, StageSelectManager.ProgressType progress)
    {
        using (var db = Open())
        {
            db.Execute("UPDATE User_Stage SET progress = ? WHERE id = ?", (int)progress, id);
        }
    }

    public int GetUserStageCrearCount_Category(int categoryId)
    {
        using (var db = Open())
        {
            // Counts the rows in this category whose progress equals Clear.
            return db.ExecuteScalar<int>("SELECT COUNT(*) FROM User_Stage WHERE category_id = ? AND progress = ?", categoryId, (int)StageSelectManager.ProgressType.Clear);
        }
    }

    public int GetUserStageCrearCount_All()
    {
        using (var db = Open())
        {
            return db.ExecuteScalar<int>("SELECT COUNT(*) FROM User_Stage WHERE progress = ?", (int)StageSelectManager.ProgressType.Clear);
        }
    }
}
