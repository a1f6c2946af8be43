using DalsaTra.Entities;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Base of the managers: the domain they work on and the user they work for.
    /// </summary>
    public abstract class BaseManager
    {
        public int DomainId { get; set; }

        public IUser IUser { get; set; }
    }
}
