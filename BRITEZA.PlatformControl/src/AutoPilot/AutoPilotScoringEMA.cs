/*
 * Exponentially smooths a stream of values; the first Update adopts its input, and later ones
 * blend by an alpha clamped to 0.0001–1.
 */
namespace BRITEZA.PlatformControl.AutoPilot;

public sealed class EMASmoother
{
    private double? _value;
    private readonly double _alpha;

    public EMASmoother(double alpha = 0.2)
    {
        _alpha = System.Math.Clamp(alpha, 0.0001, 1.0);
    }

    public double Update(double val)
    {
        if (_value is null)
        {
            _value = val;
        }
        else
        {
            _value = _alpha * val + (1.0 - _alpha) * _value.Value;
        }
        return _value.Value;
    }

    /// <summary>
    /// Throws before the first Update.
    /// </summary>
    public double Value => _value.Value;
}
