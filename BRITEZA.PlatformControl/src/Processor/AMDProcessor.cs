/*
 * Gives a processor a name and an ICPUController, and passes both TDP overloads straight to that
 * controller; ProcessorManager builds it with a LegionGoController or a RyzenAdjController.
 */
using BRITEZA.PlatformControl.Hardware.GPU;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Processor;

public class AMDProcessor : BaseProcessor
{
    public AMDProcessor(string nombre, ICPUController controlador) : base(nombre, controlador) { }

    public void SetTDP(int min, int max)
    {
        controlador.SetTDP(min, max);
    }

    public void SetTDP(int stapm, int slow, int fast)
    {
        controlador.SetTDP(stapm, slow, fast);
    }
}
