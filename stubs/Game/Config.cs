// Stand-in for the game's configuration (GameCore.HotUpdate): its singletons, config tables,
// language texts and settings, filled by World from the world file.

namespace GameCore.HotUpdate;

public abstract class BaseSingleton<T> where T : BaseSingleton<T>, new()
{
    private static T? _instance;

    public static bool IsInstanceCreated => _instance != null;

    public static T Instance => _instance ??= new T();

    // The world sets and drops its singletons, as the game does between the menu and a save.
    internal static void Set(T? instance) => _instance = instance;
}

public enum LanguageType
{
    English,
    Chinese,
    ChineseSimplified = Chinese,
}

public sealed class CustomCache
{
    public Dictionary<string, string>? EnglishLanguageMap;
    public Dictionary<string, string>? ChineseLanguageMap;
}

public sealed class ConfigManager : BaseSingleton<ConfigManager>
{
    public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Buff> _Config_Buff_Dict = new();
    public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Effect> _Config_Effect_Dict = new();
    public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Item> _Config_Item_Dict = new();
    public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Action> _Config_Action_Dict = new();
    public Il2CppSystem.Collections.Generic.Dictionary<int, Config_FoodType> _Config_FoodType_Dict = new();
    public CustomCache customCache = new();

    public string GetLocalTxt(string key) => GetLocalTxtByLanguage(key,
        BaseSingleton<SettingManager>.IsInstanceCreated && SettingManager.Instance.IsChinese() ? LanguageType.Chinese : LanguageType.English);

    // The key itself when there is no text for it.
    public string GetLocalTxtByLanguage(string key, LanguageType language)
    {
        var map = language == LanguageType.Chinese ? customCache.ChineseLanguageMap : customCache.EnglishLanguageMap;
        return map != null && map.TryGetValue(key, out string? text) ? text : key;
    }
}

public sealed class SettingManager : BaseSingleton<SettingManager>
{
    public LanguageType Language;

    public bool IsChinese() => Language == LanguageType.Chinese;
}

public static class GameKey
{
    public const int Buff_BagOverweight = 10020;
}

public static class Toolset
{
    // Game seconds per real second.
    public static int TimeScale { get; internal set; } = 60;
}

public sealed class Config_Buff
{
    public int ID;
    public string Name = "";
    public string Des = "";
    public string Name_Local = "";
    public string Des_Local = "";
    public bool IsGood;
    public bool IsHide;
    public float BuffDuring;
    public int BuffDisplayType;
    public int EffectConfigId;
    public List<string>? TagList;
}

public sealed class Config_Effect
{
    public int ID;
    public string ConfigName = "";
    public float FloatValue0;
    public int IntValue0, IntValue1, IntValue3;
    public float BuffInterval, BuffSpeed;
    public float BuffSatietyInterval, BuffMoraleInterval, BuffStaminaInterval, BuffVitalityInterval;
    public float BuffSatietyStart, BuffMoraleStart, BuffStaminaStart, BuffVitalityStart;
    public float BuffSatietyEnd, BuffMoraleEnd, BuffStaminaEnd, BuffVitalityEnd;
    public float BuffSatietyMax, BuffMoraleMax, BuffStaminaMax, BuffVitalityMax;
    public float BuffSatietyAdd, BuffMoraleAdd, BuffStaminaAdd, BuffVitalityAdd;
    public float BuffSatietyDel, BuffMoraleDel, BuffStaminaDel, BuffVitalityDel;
    public float BuffSatietyFood1Add_Ratio, BuffSatietyFood2Add_Ratio, BuffSatietyFood3Add_Ratio, BuffSatietyFood4Add_Ratio,
        BuffSatietyFood5Add_Ratio, BuffSatietyFood6Add_Ratio, BuffSatietyFood7Add_Ratio, BuffSatietyFood8Add_Ratio,
        BuffSatietyFood9Add_Ratio, BuffSatietyFood10Add_Ratio, BuffSatietyFood11Add_Ratio;
    public float EF_BuffMoraleFood1Add_Ratio, EF_BuffMoraleFood2Add_Ratio, EF_BuffMoraleFood3Add_Ratio, EF_BuffMoraleFood4Add_Ratio,
        EF_BuffMoraleFood5Add_Ratio, EF_BuffMoraleFood6Add_Ratio, EF_BuffMoraleFood7Add_Ratio, EF_BuffMoraleFood8Add_Ratio,
        EF_BuffMoraleFood9Add_Ratio, EF_BuffMoraleFood10Add_Ratio, EF_BuffMoraleFood11Add_Ratio;
    public List<int>? EDelBuff;
    public List<int>? EAddBuff;
}

public sealed class Config_Item
{
    public int ID;
    public string ItemName = "";
    public string WebIcon = "";
    public bool CantUse;
    public int UseAction;
}

public sealed class Config_Action
{
    public int ID;
    public int EffectConfigID;
}

public sealed class Config_FoodType
{
    public int ID;
    public string Name = "";
}
