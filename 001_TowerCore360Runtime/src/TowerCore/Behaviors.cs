namespace TowerCore
{
    /// <summary>
    /// How a creep type acts on the field (EnemyBasis.BasicBehavior, read as an int from the unit data).
    /// </summary>
    public enum EnemyBasicBehavior
    {
        Passive,
        Aggressive,
        Swarm,
        Bomber,
        Mini
    }

    /// <summary>
    /// How a tower type attacks (TowerBasis.AttackBehavior, read as an int from the unit data).
    /// </summary>
    public enum TowerAttackBehavior
    {
        Wall,
        Spread,
        Repel,
        Beam
    }

    /// <summary>
    /// What a tower type does when it dies (TowerBasis.DeathBehavior, read as an int from the unit data).
    /// </summary>
    public enum TowerDeathBehavior
    {
        Normal,
        SelfDestruct
    }

    /// <summary>
    /// How a tower type interacts with its neighbours (TowerBasis.InteractionBehavior, read as an int from the unit data).
    /// </summary>
    public enum TowerInteractionBehavior
    {
    }
}
