/*
 * Holds build-wide switches: an enum value for each switch, a debug flag that can be toggled at
 * run time, and compile-time constants for the rest. ff maps an enum value to its current setting,
 * and as the constants stand only STANDALONE is on.
 */
using UnityEngine;

public class  FeatureFlags{
    public enum featureFlag
	{
		DEBUG,
        REVIEW_REQUEST,
        PAYWALL,
        GOOGLE_PLAY,
        IOS,
        ELEVATE,
        STEAM,
		IDREAMSKY,
		STANDALONE,
        
	}

	/// <summary>
	/// The only switch that can change at run time, through toggleDebug.
	/// </summary>
	public static bool DEBUG = false;

	public const bool
        REVIEW_REQUEST = false,
        PAYWALL = false,
	    GOOGLE_PLAY = false,
	    IOS = false,
	    ELEVATE = false,
		STEAM = false,
		IDREAMSKY = false,
		STANDALONE = true;


	public static void	 toggleDebug()
	{
		DEBUG = !DEBUG;
	}
	public static bool ff(featureFlag f)
    {
        switch (f)
        {
            case FeatureFlags.featureFlag.DEBUG:
                return DEBUG;
            case FeatureFlags.featureFlag.REVIEW_REQUEST:
                return REVIEW_REQUEST;
            case FeatureFlags.featureFlag.PAYWALL:
                return PAYWALL;
            case FeatureFlags.featureFlag.GOOGLE_PLAY:
                return GOOGLE_PLAY;
            case FeatureFlags.featureFlag.IOS:
                return IOS;
            case FeatureFlags.featureFlag.ELEVATE:
                return ELEVATE;
            case FeatureFlags.featureFlag.STEAM:
                return STEAM;
			case FeatureFlags.featureFlag.IDREAMSKY:
				return IDREAMSKY;
			case FeatureFlags.featureFlag.STANDALONE:
				return STANDALONE;
            // Any enum value without a case reads as off.
            default:
                return false;
        }
    }
}
