/*
 * Kinds of particle: warning, circle, spot, wing and laser.
 */
namespace Eufloria
{
    enum ParticleType
    {
        Warning,
        Circle,
        Spot,
        Wing,
        Laser
    }
}
