/*
 * Applies TDP as three values: stapm, slow and fast.
 */
namespace BRITEZA.PlatformControl.Interface;

public interface IProcessor
{
    void SetTDP(int stapm, int slow, int fast);
}
