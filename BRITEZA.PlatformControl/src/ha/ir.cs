/*
 * Returns fixed strings from parameterless static methods, grouped as values, AutoPilot decisions,
 * rating letters, number formats and log pieces. Some values come from ZDConstant and follow it.
 * The rest are literals, and the endpoint address reads an environment variable on each call.
 */
using BRITEZA.PlatformControl.Devices;

namespace ha;

public static class ir
{
    // Values
    public static string aW() => "";
    public static string l() => Environment.NewLine;
    /// <summary>
    /// Follows ZDConstant.TDP_AUTOMATIC, so it changes whenever that constant changes.
    /// </summary>
    public static string BP() => ZDConstant.TDP_AUTOMATIC;
    /// <summary>
    /// ZD_SIN_CONTROL is an alias of ZD_GENERIC_2, so this returns that device string.
    /// </summary>
    public static string BL() => ZDConstant.ZD_SIN_CONTROL;
    /// <summary>
    /// Literal copies that currently equal ZDConstant.ZD_GO_1 and ZD_GO_UG; they won't follow
    /// changes made there.
    /// </summary>
    public static string BF() => "LegionGo";
    public static string BG() => "ROGAlly";
    public static string CN() => "Core #";
    /// <summary>
    /// Battery capacity sensor names, kept as plain literals rather than shared constants.
    /// </summary>
    public static string Hp() => "Remaining Capacity";
    public static string HQ() => "Full Charged Capacity";
    public static string Da() => "ADLX";
    public static string cw() => "1.0.0";
    public static string cX() => "SmartProfiles.Widget";
    public static string cx() => "game";
    public static string bv() => "succeeded";
    public static string Gy() => "application/json";
    /// <summary>
    /// Unlike the static read-only fields in K, this is evaluated on every call, so a changed
    /// environment variable takes effect at the next call.
    /// </summary>
    public static string Dz() => Environment.GetEnvironmentVariable("SMARTPROFILES_AUTOPILOT_URL") ?? "https://api.smartprofiles.example/autopilot/decision";

    // Decisions
    public static string dp() => "decrease_tdp";
    public static string dR() => "increase_tdp";
    public static string dq() => "maintain";
    public static string dQ() => "idle";
    public static string gK() => "cant_reach_fps";
    /// <summary>
    /// gK and gb are further decision words, alongside the three TDP outcomes and idle.
    /// </summary>
    public static string gb() => "api_error";

    // Rating letters
    public static string bU() => "S";
    /// <summary>
    /// Rating letters run from S down to F in six steps; bU above is the top letter.
    /// </summary>
    public static string EP() => "A";
    public static string Ep() => "B";
    public static string EQ() => "C";
    public static string Eq() => "D";
    public static string ER() => "F";

    // Number formats
    public static string gj() => "F1";
    /// <summary>
    /// gm and Gk both give two decimals, so 59.956 becomes "59.96"; gj above gives one decimal, so
    /// the same value becomes "60.0".
    /// </summary>
    public static string gm() => "F2";
    public static string Gk() => "F2";
    /// <summary>
    /// A three-section format: positive values get a plus sign, negative values a minus sign, and
    /// zero has its own form. For example, 2.34 gives "+2.3", -0.5 gives "-0.5", and -0.04 rounds
    /// to zero and prints "0.0".
    /// </summary>
    public static string ee() => "+0.0;-0.0;0.0";

    // Log text
    public static string G() => "AutoPilotManager - > ";
    /// <summary>
    /// These pieces are meant to be joined; most start or end with a space, so they need no
    /// separators.
    /// </summary>
    public static string dA() => "Processor";
    public static string da() => " not supported: no TDP controller";
    public static string Gb() => " ready";
    public static string dB() => " started, sensors open";
    public static string db() => "CPU hardware found: ";
    public static string dC() => "CPU sensors: ";
    public static string dc() => "CPU temperature sensors: ";
    public static string dD() => "CPU core clock sensors: ";
    public static string dd() => " TDP limits: min ";
    public static string dE() => ", mid ";
    public static string de() => ", max ";
    public static string dF() => " AutoPilot started: refresh rate ";
    public static string df() => " Hz, FPS target ";
    public static string dG() => "AutoPilot stopped";
    public static string dg() => " no refresh rates known, refresh rate left as is";
    public static string dH() => " stable FPS readings: ";
    public static string dh() => ", estimated refresh rate: ";
    public static string dI() => ", last average FPS: ";
    public static string di() => " changing refresh rate from ";
    public static string dJ() => " Hz to ";
    public static string dj() => " Hz";
    public static string dK() => " refresh rate applied: ";
    public static string dk() => " Hz, selected: ";
    /// <summary>
    /// Same text as dj.
    /// </summary>
    public static string Dw() => " Hz";
    public static string dL() => " power source changed, on AC: ";
    public static string dl() => " on AC: full TDP range, FPS target and limit from the profile";
    public static string dM() => " on battery: TDP max lowered by 5 W";
    public static string dm() => " on battery: TDP lowered to ";
    public static string dN() => "TDP peak: last applied ";
    public static string dn() => ", highest ";
    public static string dO() => ", current ";
    public static string @do() => ", evaluator ";
    public static string dP() => ", max reached ";
    public static string gC() => " tick skipped: previous tick still running";
    public static string gc() => " FPS: ";
    public static string gD() => ", avg FPS: ";
    public static string gd() => ", evaluator: ";
    public static string gE() => ", TDP: ";
    public static string ge() => ", AutoPilot on: ";
    public static string gF() => ", refresh rate: ";
    /// <summary>
    /// Each of these messages names a fixed replacement value inside its text, so changing that
    /// value means editing the string as well.
    /// </summary>
    public static string gf() => " TDP ratio is not a number, using 0.001";
    public static string gG() => " stable counter: ";
    public static string gg() => " samples (off-screen FPS ";
    public static string gH() => ", frame times ";
    public static string gh() => ", FPS ";
    public static string gI() => ", resolution ";
    /// <summary>
    /// The closing parenthesis for the one that gg opens.
    /// </summary>
    public static string H() => ")";
    public static string gi() => " game below its FPS target, hold ";
    public static string gJ() => ", avg FPS ";
    public static string gk() => " game can't reach its FPS target, new target: ";
    public static string gL() => "Extreme FPS jump ignored: ";
    public static string gl() => " FPS";
    public static string gM() => "Frame time ";
    /// <summary>
    /// Read in order, gM, gN and gn leave gaps for a frame time, an FPS value and an expected frame
    /// time.
    /// </summary>
    public static string gN() => " ms is below half the expected one at ";
    public static string gn() => " FPS, using the expected ms: ";
    public static string gO() => "Evaluator: ";
    public static string go() => ", decision: ";
    public static string gP() => "Not lowering: the last lowering failed. Last applied ";
    public static string gp() => "Lowering TDP to ";
    public static string gQ() => "Not lowering: GPU bound at ";
    public static string gq() => "% usage, FPS ratio ";
    public static string gR() => "Not raising: the last raise failed. Last applied ";
    public static string gr() => "Raising TDP to ";
    public static string gS() => "Decision: ";
    public static string gs() => ", FPS target ";
    public static string Bv() => ", new TDP ";
    public static string gT() => ", clamped TDP ";
    public static string gt() => "Applying TDP ";
    public static string gU() => " AutoPilot error: ";
    public static string Gw() => "fps_ratio is not a number, using 0";
    public static string GX() => "fps_deficit is not a number, using 0";
    public static string Gx() => "frametime_ratio is not a number, using 0.001";
    public static string GY() => "tdp_normalizado is not a number, using 0.001";
    public static string GZ() => "AutoPilot API request: ";
    public static string Gz() => "AutoPilot API response: ";
    public static string gA() => "AutoPilot API answer: ";
    public static string ga() => " (status ";
    public static string gB() => "AutoPilot API request failed: ";
}
