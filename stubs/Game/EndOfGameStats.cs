// Stand-in for the game's end-of-game stats: one PlayerStats per player slot, of which the mod reads turnAmount.
public class EndOfGameStats
{
    public PlayerStats[] allPlayerStats = new PlayerStats[0];
}

public class PlayerStats
{
    public int turnAmount;
}
