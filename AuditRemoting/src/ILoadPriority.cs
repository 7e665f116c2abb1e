/*
 * Declares one call that asks to prioritize loading for a named repository.
 */
namespace AuditRemoting {
    public interface ILoadPriority {

        void PrioritizeLoad(string reposName);

    }



}
