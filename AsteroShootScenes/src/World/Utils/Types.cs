/*
 * Enums naming the kinds of score and the upgradeable skills.
 */
namespace AsteroShoot.Scenes.World.Utils;

public enum ScoresTypes {
    Score, Coin
}

public enum SkillsTypes {
    Power, Speed, CoinsDrop
};
