/*
 * Contract for entities that are activated, updated, rendered and shut down.
 */
namespace Eufloria
{
    interface IGameEntity
    {
        void Activate(Attributes a);
        void Update(float time);
        void Render(float scale);
        void Shutdown();
        bool Active
        {
            get;
            set;
        }
    }
}
