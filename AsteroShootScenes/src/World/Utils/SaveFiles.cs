/*
 * Plain property bags that give the two saved files their shape, with Settings nesting a Skills
 * and a SoundFx object inside it.
 */
namespace AsteroShoot.Scenes.World.Utils;

/// <summary>
/// Shape of user://Scores.json.
/// </summary>
public class Scores {
    public int PlayerScore { get; set; }
    public int CoinsScore { get; set; }
    public int Level { get; set; }
}

/// <summary>
/// Shape of user://Settings.json.
/// </summary>
public class Settings {
    public Skills Skills { get; set; }
    public SoundFx SoundFx { get; set; }
}

public class Skills {
    public int Power { get; set; }
    public int Speed { get; set; }
    public int CoinsDrop { get; set; }
}

public class SoundFx {
    /// <summary>
    /// Sound and Music are separate flags, so each can be switched off independently.
    /// </summary>
    public bool Sound { get; set; }
    public bool Music { get; set; }
}
