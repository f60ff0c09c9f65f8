// Stand-in for the game's TimeOfDay (the quota clock). SetNewProfitQuota counts the quota as fulfilled.
using System.Runtime.CompilerServices;
using Unity.Netcode;

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance;

    public int timesFulfilledQuota;
    public int profitQuota;
    public int quotaFulfilled;
    public int daysUntilDeadline;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetNewProfitQuota() => timesFulfilledQuota++;
}
