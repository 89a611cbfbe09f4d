/*
 * Base for IProcessor implementations: it stores a name and the ICPUController given at
 * construction, and forwards frequency and TDP calls to that controller through virtual methods
 * that subclasses may replace.
 */
using BRITEZA.PlatformControl.Interface;

namespace BRITEZA.PlatformControl.Processor;

public abstract class BaseProcessor : IProcessor
{
    protected readonly ICPUController controlador;

    public bool Initialized { get; private set; } = false;
    public string Name { get; protected set; }

    public BaseProcessor(string nombre, ICPUController controlador)
    {
        Name = nombre;
        this.controlador = controlador;
        // Initialized has no other setter, so every constructed instance reports true.
        Initialized = true;
    }

    public virtual float GetFrequency()
    {
        return controlador.GetFrequency();
    }

    public virtual void SetFrequency(float frecuencia)
    {
        controlador.SetFrequency(frecuencia);
    }

    public virtual void SetTDP(int min, int max)
    {
        controlador.SetTDP(min, max);
    }

    public virtual void SetTDP(int stapm, int slow, int fast)
    {
        controlador.SetTDP(stapm, slow, fast);
    }
}
