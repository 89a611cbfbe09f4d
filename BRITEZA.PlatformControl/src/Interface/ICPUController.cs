/*
 * Gets and sets the CPU frequency, and sets TDP limits either as a min/max pair or as three
 * values.
 */
namespace BRITEZA.PlatformControl.Interface;

public interface ICPUController
{
    float GetFrequency();
    void SetFrequency(float frecuencia);
    void SetTDP(int min, int max);
    void SetTDP(int stapm, int slow, int fast);
}
