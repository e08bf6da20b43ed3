/*
 * Declares every Sharp Glass setting and binds it in the BepInEx config file with its section,
 * key, default, description and, where given, an allowed range.
 */
using BepInEx.Configuration;

namespace SharpGlass;

internal static class GlassConfig
{
    /// <summary>
    /// Each entry stays null until Init runs, so any read before then throws. Init must run before
    /// GlassAudio.Init, which reads AudioMaxDistance, and before GlassManager checks Enabled during
    /// level handling or in Update.
    /// </summary>
    public static ConfigEntry<bool> Enabled = null!;
    public static ConfigEntry<int> PatchesPerLevel = null!;
    public static ConfigEntry<int> MaxPatches = null!;
    public static ConfigEntry<float> MinPatchSpacing = null!;
    public static ConfigEntry<float> ExtractionClearance = null!;
    public static ConfigEntry<float> TruckClearance = null!;
    public static ConfigEntry<float> MaxFloorSlope = null!;

    /// <summary>
    /// RadiusForAction picks one of these radii by step action (walk, sprint, landing) for the
    /// investigate call. HandleNoise clamps the result again to 0..25, the same bounds as the
    /// ranges below.
    /// </summary>
    public static ConfigEntry<int> WalkRadius = null!;
    public static ConfigEntry<int> SprintRadius = null!;
    public static ConfigEntry<int> LandingRadius = null!;
    public static ConfigEntry<bool> CrouchSilent = null!;
    /// <summary>
    /// GlassManager.Update compares this against the time of the last triggered step. At the
    /// default 0.6 s, a player moving over glass raises at most one noise event per 0.6 s, even
    /// though the check runs every 0.1 s.
    /// </summary>
    public static ConfigEntry<float> NoiseCooldown = null!;

    public static ConfigEntry<float> AudioVolume = null!;
    /// <summary>
    /// AudioMaxDistance is applied when the source pool is built and again on every Play, so a
    /// change made while running reaches the next crunch.
    /// </summary>
    public static ConfigEntry<float> AudioMaxDistance = null!;
    public static ConfigEntry<bool> DrawGizmos = null!;

    /// <summary>
    /// BepInEx clamps values outside an AcceptableValueRange when they are loaded or set, so
    /// callers can rely on the stated bounds. Entries bound without a range, such as the booleans,
    /// accept any value of their type.
    /// </summary>
    public static void Init(ConfigFile config)
    {
        Enabled = config.Bind("General", "Enabled", true, "Master switch for Sharp Glass.");
        PatchesPerLevel = config.Bind("General", "PatchesPerLevel", 18,
            new ConfigDescription("Base number of glass patches per level. Room count scales this value.",
                new AcceptableValueRange<int>(6, 40)));
        MaxPatches = config.Bind("General", "MaxPatches", 30,
            new ConfigDescription("Hard cap on patches after room scaling.", new AcceptableValueRange<int>(10, 60)));
        MinPatchSpacing = config.Bind("Placement", "MinPatchSpacing", 2.5f,
            new ConfigDescription("Minimum distance between glass patches in metres.",
                new AcceptableValueRange<float>(1.5f, 5f)));
        ExtractionClearance = config.Bind("Placement", "ExtractionClearance", 4f,
            new ConfigDescription("Keep glass at least this far from extraction points.",
                new AcceptableValueRange<float>(0f, 10f)));
        TruckClearance = config.Bind("Placement", "TruckClearance", 8f,
            new ConfigDescription("Keep glass at least this far from the truck/start.",
                new AcceptableValueRange<float>(0f, 20f)));
        MaxFloorSlope = config.Bind("Placement", "MaxFloorSlope", 12f,
            new ConfigDescription("Maximum floor angle in degrees. Steeper surfaces are rejected.",
                new AcceptableValueRange<float>(2f, 30f)));
        WalkRadius = config.Bind("Noise", "WalkRadius", 12,
            new ConfigDescription(
                "Enemy investigate radius for walking on glass. Values above 10 also affect enemy respawn timers.",
                new AcceptableValueRange<int>(0, 25)));
        SprintRadius = config.Bind("Noise", "SprintRadius", 18,
            new ConfigDescription("Enemy investigate radius for sprinting on glass.", new AcceptableValueRange<int>(0, 25)));
        LandingRadius = config.Bind("Noise", "LandingRadius", 20,
            new ConfigDescription("Enemy investigate radius for landing on glass.", new AcceptableValueRange<int>(0, 25)));
        CrouchSilent = config.Bind("Noise", "CrouchSilent", true,
            new ConfigDescription("Crouch-walking on glass makes no noise."));
        NoiseCooldown = config.Bind("Noise", "NoiseCooldown", 0.6f,
            new ConfigDescription("Seconds between glass noise events for one player.",
                new AcceptableValueRange<float>(0.2f, 2f)));
        AudioVolume = config.Bind("Audio", "Volume", 0.8f,
            new ConfigDescription("Crunch volume.", new AcceptableValueRange<float>(0f, 1f)));
        AudioMaxDistance = config.Bind("Audio", "MaxDistance", 25f,
            new ConfigDescription("Maximum distance at which a crunch can be heard.",
                new AcceptableValueRange<float>(5f, 60f)));
        DrawGizmos = config.Bind("Debug", "DrawGizmos", false,
            new ConfigDescription("Draw glass patch positions in the Unity scene view."));
    }
}
