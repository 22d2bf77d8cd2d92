namespace Evvezo.Utils
{
    /// <summary>
    /// What a rewarded video ended with.
    /// </summary>
    public enum TypeReward
    {
        FINISH,
        CLOSE
    }
}
