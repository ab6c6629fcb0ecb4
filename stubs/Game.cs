// Stand-in for the game's own classes (its Assembly-CSharp): only the members the plugin uses,
// and the constructors the example host fills its sample data with. Texts are fields, as the
// plugin writes them through reflection on fields.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public enum Locale
{
    English
}

public class TextLocalized
{
    private static Dictionary<string, TextLocalized> textLocalizedByID = new Dictionary<string, TextLocalized>();

    public string textID;
    private Dictionary<Locale, string> textByLocale = new Dictionary<Locale, string>();

    // The game's parser makes one entry per text id and registers it by that id.
    public TextLocalized(string textID, string englishText)
    {
        this.textID = textID;
        textByLocale[Locale.English] = englishText;
        textLocalizedByID[textID] = this;
    }

    // Kept out of line so that Harmony's patch is always reached.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetText(Locale locale)
    {
        return textByLocale.TryGetValue(locale, out string text) ? text : null;
    }
}

public static class ParserData
{
    // The game parses its data files here; the host fills the static lists itself before calling
    // it, so there is nothing left to do but be patched.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadAllData()
    {
    }
}

public static class TextFilter
{
    // The game's filter is not rebuilt; the text comes back as it was given.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string FilterResultText(string text)
    {
        return text;
    }
}

public enum CharaFact
{
    likes
}

public struct FillbarData
{
    public string labelLeft;
    public string labelRight;
}

public class Chara
{
    public static List<Chara> allCharas = new List<Chara>();
    public string nickname;
    public Dictionary<CharaFact, string> facts = new Dictionary<CharaFact, string>();
    public FillbarData[] fillbarDatas;
}

public class Location
{
    public static List<Location> allLocations = new List<Location>();
    public string locationName;
}

public class Season
{
    public static List<Season> allSeasons = new List<Season>();
    public string seasonName;
}

public class Biome
{
    public static List<Biome> allBiomes = new List<Biome>();
    public string biomeRegionName;
}

public class Job
{
    public static List<Job> allJobs = new List<Job>();
    public string jobName;
}

public class Perk
{
    public static List<Perk> allPerks = new List<Perk>();
    public string perkName;
    public string description;
    private string[] snippets;
    private string perkExtraSnippet;

    public Perk(string[] snippets, string perkExtraSnippet)
    {
        this.snippets = snippets;
        this.perkExtraSnippet = perkExtraSnippet;
    }
}

public class Status
{
    public static List<Status> allStatuses = new List<Status>();
    public string statusName;
    public string description;
    public string effect;
}

public class Ending
{
    public static List<Ending> allEndings = new List<Ending>();
    public string endingName;
    public string preamble;
}

public class Cheevo
{
    public static List<Cheevo> allCheevos = new List<Cheevo>();
    public string cheevoName;
    public string description;
}

public class CardData
{
    public static List<CardData> allCards = new List<CardData>();
    public string cardName;
}

public class CardAbilityType
{
    private static List<CardAbilityType> allAbilities = new List<CardAbilityType>();
    public string abilityName;
    public string text;
    public string tooltip;
    public string singularTooltip;
    public string negativeTooltip;
    public string gearTooltip;

    // The game registers each ability type it parses.
    public CardAbilityType()
    {
        allAbilities.Add(this);
    }
}

public class BattleBonus
{
    public static List<BattleBonus> allBonuses = new List<BattleBonus>();
    public string bonusName;
}

public class BattleCondition
{
    public static List<BattleCondition> allConditions = new List<BattleCondition>();
    public string conditionName;
}

public class Collectible
{
    public static List<Collectible> allCollectibles = new List<Collectible>();
    public string collectibleName;
    public string collectibleNamePlural;
}
