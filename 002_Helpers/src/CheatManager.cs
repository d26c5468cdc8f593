/*
 * Stores on/off cheat switches as bits of one static integer. Each boolean property reads or
 * writes its CheatType's bit, ActiveCheats lists the set bits, and ResetCheats clears all of them.
 */
using System.Collections.Generic;
using Welderix;

public static class CheatManager
{
    /// <summary>
    /// A member's numeric value, from 0 for PlayerMini to 8 for LevelStorm, is its bit position, so
    /// reordering members moves cheats to other bits.
    /// </summary>
    public enum CheatType
    {
        PlayerMini,
        PlayerMega,
        PlayerBoost,
        PlayerInvisible,
        EnemyMini,
        EnemyMega,
        LavaHard,
        LavaEasy,
        LevelStorm
    }

    private static int _cheats = 0;
    private static bool IsCheatActive( CheatType flag )
    {
        int bit = (int)flag;
        return((_cheats & (1 << bit)) != 0);
    }

    /// <summary>
    /// Setting PlayerBoost (bit 2) ORs in 4, and then setting LavaHard (bit 6) ORs in 64, giving
    /// 68. Clearing PlayerBoost afterwards leaves 64.
    /// </summary>
    private static void SetCheatActive( CheatType flag, bool setIt )
    {
        int bit = (int)flag;
        if(setIt)
        {
            _cheats |= (1 << (bit & 31));
        }
        else
        {
            _cheats &= ~(1 << (bit & 31));
        }
    }

    public static void ResetCheats()
    {
        _cheats = 0;
    }

    public static List<CheatType> ActiveCheats
    {
        get
        {
            List<CheatType> ret = new List<CheatType>();
            var values = System.Enum.GetValues( typeof( CheatType ) );
            var count = values.Length;
            for( int i = 0; i < count; i++ )
            {
                // The cast assumes enum values run from 0 without gaps; results come out in
                // declaration order, in a new list on each read.
                CheatType flag = (CheatType)i;
                if( IsCheatActive( flag ) )
                {
                    ret.Add( flag );
                }
            }
            return( ret );
        }
    }

    #region Player

    public static bool bPlayerMini
    {
        get { return( IsCheatActive( CheatType.PlayerMini ) ); }
        set { SetCheatActive( CheatType.PlayerMini, value ); }
    }

    public static bool bPlayerMega
    {
        get { return(IsCheatActive( CheatType.PlayerMega )); }
        set { SetCheatActive(CheatType.PlayerMega, value); }
    }

    public static bool bPlayerBoost
    {
        get { return( IsCheatActive( CheatType.PlayerBoost ) ); }
        set { SetCheatActive( CheatType.PlayerBoost, value ); }
    }

    public static bool bPlayerInvisible
    {
        get { return( IsCheatActive( CheatType.PlayerInvisible ) ); }
        set { SetCheatActive( CheatType.PlayerInvisible, value ); }
    }
    #endregion

    #region Enemy

    public static bool bEnemyMini
    {
        get { return( IsCheatActive( CheatType.EnemyMini ) ); }
        set { SetCheatActive( CheatType.EnemyMini, value ); }
    }

    public static bool bEnemyMega
    {
        get { return( IsCheatActive( CheatType.EnemyMega ) ); }
        set { SetCheatActive( CheatType.EnemyMega, value ); }
    }

    #endregion

    #region Level

    public static bool bLavaHard
    {
        get { return (IsCheatActive(CheatType.LavaHard)); }
        set { SetCheatActive(CheatType.LavaHard, value); }
    }

    public static bool bLavaEasy
    {
        get { return (IsCheatActive(CheatType.LavaEasy)); }
        set { SetCheatActive(CheatType.LavaEasy, value); }
    }

    public static bool bLevelStorm
    {
        get { return (IsCheatActive(CheatType.LevelStorm)); }
        set { SetCheatActive(CheatType.LevelStorm, value); }
    }
    #endregion
}
