/*
 * Holds the process-wide settings state: the Global settings, the active game's override and the
 * resolved Effective settings. Entering or leaving a game, forcing a TDP mode and every Mutate
 * call all end in Recompute, which resolves Effective, applies any forced TDP mode, and pushes a
 * merged copy into ZDAppSettings, which is then saved. Mutate decides whether an edit lands in the
 * per-game override file or in the global profile. The two Apply methods switch GPU features only
 * where the current state differs from what is wanted.
 */
namespace BRITEZA.PlatformControl.Settings.Profiles;

using System.Linq;
using System.Text.Json;

using BRITEZA.PlatformControl.Hardware.GPU;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Models;
using BRITEZA.PlatformControl.Util;

public static class ProfileRuntime
{
    public static string? ActiveGameId { get; private set; } = null;
    /// <summary>
    /// Global stays null until InitializeFromExisting runs; Recompute returns early while it is
    /// null, but EnterGame and Mutate dereference it and throw.
    /// </summary>
    public static IAppSettings? Global { get; private set; } = null!;
    public static GameOverrides? CurrentOverride { get; private set; } = null!;
    public static EffectiveSettings? Effective { get; private set; } = null!;

    /// <summary>
    /// Once this is set, it replaces TDPMode in each later Effective until ForceTDPMode is called
    /// with null.
    /// </summary>
    private static string? _forceTDPMode = null;
    private static string name = global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aS();
    /// <summary>
    /// Only Mutate takes this lock; EnterGame, ExitGame and ResetOverrideForActiveGame change the
    /// same state without it.
    /// </summary>
    private static readonly object _lock = new();

    /// <summary>
    /// Call once at boot: adopt your existing global settings as the new Global core.
    /// </summary>
    public static void InitializeFromExisting()
    {
        // Global takes the object ZDAppSettings holds now; that object is written as the global
        // profile file, then Effective is computed once.
        Global = ZDAppSettings.Settings;
        ProfilesStore.EnsureDirs();
        ProfilesStore.SaveGlobal(Global);
        Recompute();
    }

    private static bool IsGamePath(string? candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
            return false;

        var clean = candidate.Trim('"').Split('?')[0];
        return Path.IsPathRooted(clean) &&
               clean.EndsWith(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aH(), StringComparison.OrdinalIgnoreCase);
    }

    public static void ForceTDPMode(string mode)
    {
        _forceTDPMode = mode;
        Recompute();
    }

    public static void EnterGame(string gameId)
    {
        // Anything after the first '!' is dropped. When the resource marker is present, the id is
        // reduced to a bare file name: for example, "C:\Games\Foo.exe?x=1" in quotes loses its
        // quotes and its query and becomes Foo.
        gameId = gameId.Split('!')[0];
        if (gameId.Contains(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.ah()))
        {
            gameId = Path.GetFileNameWithoutExtension(gameId.Trim('"').Split('?')[0]);
            PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aI())}{gameId}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.ai())}{gameId}");
        }

        PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aJ())}{gameId}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aj())}{Global!.PerGameEnabled}");
        ActiveGameId = gameId;

        // With per-game profiles off, no override is loaded even if a file exists; with them on, a
        // missing file also leaves CurrentOverride null.
        CurrentOverride = Global.PerGameEnabled ? ProfilesStore.LoadOverride(gameId) : null;

        Recompute();
    }

    public static void ExitGame()
    {
        PlatformLog.Log(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aK());
        ActiveGameId = null;
        CurrentOverride = null;
        Recompute();
    }

    /// <summary>
    /// Effective is built from Global plus the current override, which is null when no game is
    /// active or no file exists. A forced TDP mode is applied through a with-expression copy, so
    /// the resolver's result is not changed, and SyncToWidget then publishes it.
    /// </summary>
    private static void Recompute()
    {
        if (Global is null)
            return;

        var effective = SettingsResolver.Resolve(Global, CurrentOverride!);
        Effective = _forceTDPMode is not null
            ? effective with { TDPMode = _forceTDPMode }
            : effective;

        SyncToWidget();
    }

    public static void MutateGlobal(Action<IAppSettings?> globalEdit)
        => Mutate(globalEdit, _ => { });

    public static void MutatePerGame(Action<GameOverrides> perGameEdit)
        => Mutate(_ => { }, perGameEdit);

    public static void MutateRuntime(Action<IAppSettings?> runtimeEdit, bool persistGlobal)
        => Mutate(_ => { }, _ => { }, runtimeEdit, persistGlobal);

    public static void Mutate(Action<IAppSettings?> globalEdit, Action<GameOverrides?> perGameEdit)
        => Mutate(globalEdit, perGameEdit, _ => { }, false);

    /// <summary>
    /// The shorter overloads pass no-op delegates for the edits they leave out.
    /// </summary>
    public static void Mutate(Action<IAppSettings?> globalEdit, Action<GameOverrides?> perGameEdit, Action<IAppSettings?> runtimeEdit, bool persistGlobalWhenPerGame = false)
    {
        lock (_lock)
        {
            // runtimeEdit always changes Global first, whatever the per-game state; the branch
            // below decides whether that change is written to disk.
            if (runtimeEdit is not null)
                runtimeEdit(Global!);

            // In the per-game branch, the edit goes to the in-memory override, or else the stored
            // one, or else a new one, and that file is written. globalEdit does not run, and
            // Global is saved only if persistGlobalWhenPerGame is true, so MutateGlobal during an
            // active game with per-game profiles on only rewrites the override file.
            if (Global!.PerGameEnabled && !string.IsNullOrEmpty(ActiveGameId))
            {
                var current = CurrentOverride ?? ProfilesStore.LoadOverride(ActiveGameId) ?? new GameOverrides();

                perGameEdit?.Invoke(current);
                CurrentOverride = current;

                ProfilesStore.SaveOverride(ActiveGameId, CurrentOverride);

                if (persistGlobalWhenPerGame)
                    ProfilesStore.SaveGlobal(Global);

            }
            else
            {
                // In the global branch, globalEdit and any runtimeEdit change are both written to
                // the global profile file.
                globalEdit?.Invoke(Global);
                ProfilesStore.SaveGlobal(Global);
            }

            // Recompute runs inside the lock, so the resolve and the ZDAppSettings save finish
            // before another Mutate can start.
            Recompute();
        }
    }

    // Optional: quick reset for the active game override
    public static void ResetOverrideForActiveGame()
    {
        // Deletes the game's override file and recomputes from Global alone; it does nothing when
        // no game is active.
        if (!string.IsNullOrEmpty(ActiveGameId))
        {
            ProfilesStore.ResetOverride(ActiveGameId);
            CurrentOverride = null;
            Recompute();
        }
    }

    /// <summary>
    /// Makes a deep copy through a JSON round trip, so the result is always a new object; it writes
    /// with default options and reads back with ZDJson.Options.
    /// </summary>
    public static T Clone<T>(T source)
    {
        var json = JsonSerializer.Serialize(source);
        return JsonSerializer.Deserialize<T>(json, ZDJson.Options)!;
    }

    public static void SyncToWidget()
    {
        // Returns early while ZDAppSettings has no settings; otherwise Effective must already be
        // set, as it is when Recompute calls this.
        var settings = ZDAppSettings.Settings;
        if (settings is null)
            return;

        // 1️⃣ Clone global
        var merged = ProfileRuntime.Clone(ProfileRuntime.Global!);

        // 2️⃣ Overlay Effective encima de merged
        merged.TDPMode = Effective!.TDPMode;
        // Only the listed fields come from Effective and every other field keeps Global's value;
        // Global itself is untouched because merged is a clone.
        merged.TDPVal = Effective.TDPVal;

        merged.SelectedFPSTarget = Effective.SelectedFPSTarget;
        merged.SelectedFPSLimit = Effective.SelectedFPSLimit;
        merged.SelectedRefreshRate = Effective.SelectedRefreshRate;
        merged.SelectedResolution = Effective.SelectedResolution;
        merged.FrameLimitEqRefreshRate = Effective.FrameLimitEqRefreshRate;

        merged.PerformanceOverlay = Effective.PerformanceOverlay;

        merged.EnabledAFMF = Effective.EnabledAFMF;
        merged.EnabledRSR = Effective.EnabledRSR;
        merged.EnabledImageSharpening = Effective.EnabledImageSharpening;
        merged.EnabledAntiLag = Effective.EnabledAntiLag;
        merged.EnabledBoost = Effective.EnabledBoost;
        merged.LosslessScaling = Effective.LosslessScaling;

        // 3️⃣ Publicar merged como REAL ZDAppSettings
        ZDAppSettings.SetSettings(merged);

        // 4️⃣ Persistencia
        ZDAppSettings.Save();

    }

    /// <summary>
    /// Función para aplicar las opciones a nivel de Platform Control
    /// </summary>
    public static void ApplyGPUOptionsByProfile()
    {
        // Each setting is read first and written only when it differs from Effective, so a GPU
        // already in the wanted state gets no calls. RSR and AFMF apply only to AMDGraphics, while
        // sharpening applies to any GPU.
        var gpu = GPUManager.GetCurrentGPU();
        if (gpu is not null)
        {
            if (gpu is AMDGraphics amd)
            {
                if (Effective!.EnabledRSR)
                {
                    if (!amd.GetRSR())
                        amd.SetRSR(Effective!.EnabledRSR);
                }
                else
                {
                    if (amd.GetRSR())
                        amd.SetRSR(Effective!.EnabledRSR);
                }

                // Turning AFMF on also turns Anti-Lag on. Turning AFMF off also turns Anti-Lag
                // off, but only when AFMF was found on, so Anti-Lag is left alone while AFMF stays
                // off.
                if (Effective.EnabledAFMF)
                {
                    if (!amd.GetAFMF())
                        amd.SetAFMF(Effective.EnabledAFMF);

                    if (!amd.GetAntiLag())
                        amd.SetAntiLag(true);

                    PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.G())}{name}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.ak())}{Effective.EnabledAFMF}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aL())}");
                }
                else
                {
                    if (amd.GetAFMF())
                    {
                        amd.SetAFMF(Effective.EnabledAFMF);
                        amd.SetAntiLag(false);

                        PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.G())}{name}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.ak())}{Effective.EnabledAFMF}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.al())}");
                    }
                }
            }

            if (Effective!.EnabledImageSharpening)
            {
                if (!gpu.GetSharpening())
                    gpu.SetSharpening(Effective!.EnabledImageSharpening);
            }
            else
            {
                if (gpu.GetSharpening())
                    gpu.SetSharpening(Effective!.EnabledImageSharpening);
            }
        }
    }

    /// <summary>
    /// Función para aplicar las opciones a nivel de Platform Control
    /// </summary>
    public static void ApplyGPUOptionsByAPPConf(ConfigSteps conf)
    {
        // Feature choices come from conf instead of Effective, but the display mode still comes
        // from comparing Effective with Global; with no GPU, this only logs.
        var gpu = GPUManager.GetCurrentGPU();
        if (gpu is not null)
        {
            if (gpu is AMDGraphics amd)
            {
                string res = $"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.G())}{name}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aM())}{conf.rsr_ready}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.am())}{conf.afmf_ready}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aN())}{conf.fsr}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.an())}{conf.res_width}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aO())}{conf.res_height}";
                PlatformLog.Log(res);

                // upscaling 4 turns RSR on, 0 turns it off, and any other value leaves RSR as it
                // is.
                if (conf.upscaling == 4)
                {
                    if (!amd.GetRSR())
                        amd.SetRSR(true);
                }
                else
                {
                    if (conf.upscaling == 0)
                    {
                        if (amd.GetRSR())
                        {
                            PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.G())}{name}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.ao())}");
                            amd.SetRSR(false);
                        }
                    }
                }

                // framegen 2 turns AFMF and Anti-Lag on; 0 turns both off, but only when AFMF is
                // currently on; any other value changes nothing.
                if (conf.framegen == 2)
                {
                    var status = $"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.G())}{name}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aP())}{conf.afmf_ready}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.ap())}{amd.GetAFMF()}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aQ())}{amd.GetAntiLag()}";
                    PlatformLog.Log(status);

                    if (!amd.GetAFMF())
                        amd.SetAFMF(true);

                    if (!amd.GetAntiLag())
                        amd.SetAntiLag(true);
                }
                else
                {
                    if (conf.framegen == 0)
                    {
                        if (amd.GetAFMF())
                        {
                            PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.G())}{name}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aq())}");
                            amd.SetAFMF(false);
                            amd.SetAntiLag(false);
                        }
                    }
                }
            }

            // Sharpening is only ever turned off here, for any GPU, whenever upscaling is nonzero
            // or framegen is 2; this method never turns it on.
            if (conf.upscaling != 0 || conf.framegen == 2)
            {
                if (gpu.GetSharpening())
                {
                    PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.G())}{name}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.aR())}");
                    gpu.SetSharpening(false);
                }
            }

            // Only the fields that differ between Global and Effective are changed: if both
            // differ, one combined call is made; if one differs, only that one changes; if both
            // match, nothing is called.
            if (Global!.SelectedResolution != Effective!.SelectedResolution && Global!.SelectedRefreshRate != Effective!.SelectedRefreshRate)
                GPUManager.ChangeResolutionAndRefreshRate(Effective.SelectedResolution, Effective!.SelectedRefreshRate);
            else if (Global!.SelectedResolution != Effective!.SelectedResolution)
                GPUManager.ChangeResolution(Effective!.SelectedResolution);
            else if (Global!.SelectedRefreshRate != Effective!.SelectedRefreshRate)
                GPUManager.ChangeRefreshRate(Effective!.SelectedRefreshRate);
        }
        else
        {
            PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.G())}{name}{(global::BRITEZA.PlatformControl.Resources.ProfileRuntime.ar())}");
        }
    }
}
