using System.Collections.Generic;



namespace AuditRemoting {
    /// <summary>
    /// Directory lookups used to pick trustees.
    /// </summary>
    public interface IActiveDirectory {

        List<ADTrustee> GetGroups();

        List<ADTrustee> GetMembers(string group);

        List<string> GetDomainList();



        // SearchByString() searches the group or the user based on the name or the Activedirectory ObjectUID. It returns the following:

        // output{0}: (type: string, meaning: the searchString(s) for which the user search was not successful).

        // If none of the user search fails, returns null.

        // output{1}: (type: List<ADTrustee>, meaning: A list of user search results that has a match with the search string)

        //

        // output{2}: (type: string, meaning: the searchString(s) for which the group search was not successful).

        // If none of the group search fails, returns null.
        // last:output{3}: (type: List<ADTrustee>, meaning: A list of group search results that has a match with the search string)

        // Domain property identifies the domain:  
        // If you don't wanna search outside of the domain,
        // you can create an instance of ActiveDirectory class using this sub domain syntax: "server\domain"
        List<Dictionary<string, object>> SearchByString(string domain, bool searchUsers, bool searchGroups, string searchString);

        /// <summary>
        /// Sets the scope for later searches.
        /// </summary>
        string Domain { get; set; }

    }

}
