/*
 * Parses the mst_stage text asset as a JSON array of stages, sorted by id, once when the singleton
 * instance is first created; both lookups then filter that in-memory list.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// ステージのマスタ
/// </summary>
public class Mst_Stage
{
    public int id;
    public int category_id;
    public string texture_name;
    /// <summary>StageSelectManager.LockType</summary>
    public int lock_type;
    /// <summary>Timerは分、ClearCategoryとClearAllはクリア数</summary>
    public int lock_value;
}

/// <summary>
/// Resources/mst_stageから読むマスタデータ
/// </summary>
public class ORMAccessMst : Singleton<ORMAccessMst>
{
    private List<Mst_Stage> mstStageList;

    public ORMAccessMst()
    {
        TextAsset textAsset = Resources.Load("mst_stage", typeof(TextAsset)) as TextAsset;
        mstStageList = JsonConvert.DeserializeObject<List<Mst_Stage>>(textAsset.text).OrderBy(s => s.id).ToList();
    }

    public Mst_Stage GetMstStage(int id)
    {
        // No matching id gives null.
        return mstStageList.FirstOrDefault(s => s.id == id);
    }

    /// <summary>
    /// カテゴリのステージ一覧(0は全ステージ)
    /// </summary>
    public List<Mst_Stage> GetMstStageList_Category(int category)
    {
        // Category 0 selects every stage; matches keep the ascending id order set when loading.
        return mstStageList.Where(s => category == 0 || s.category_id == category).ToList();
    }
}
