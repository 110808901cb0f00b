/*
 * Maps supply chain group codes to member names and group records, matching codes
 * case-insensitively.
 */
using System.Linq;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class SupplyChainGroupsRepository : Repository<SupplyChainGroup>,  ISupplyChainGroupsRepository
    {
        public SupplyChainGroupsRepository(IUnitOfWork uow) : base(uow) { }

        public string GetNameForCode(string code)
        {
            // Codes whose third character is a digit carry a two-letter group prefix plus a
            // number, such as "ab3".
            if (code.Length > 2 && char.IsDigit(code[2]))
            {
                var alphaPart = code.Substring(0, 2);
                var numericPart = code.Last().ToString();
                // For "ab3", the group whose Code lowercases to "ab" is found and its Members
                // value is read; with no match, name is null.
                var name = Get().FirstOrDefault(s => s.Code.ToLower() == alphaPart.ToLower())?.Members;
                if (!string.IsNullOrWhiteSpace(numericPart))
                {
                    // For "ab3", the result is the Members value followed by " 3"; when no group
                    // matched, null plus the text gives just " 3".
                    name += " " + numericPart;
                }
                return name;
            }
            // Other codes are matched whole, ignoring case, and return null when no group matches.
            return Get().FirstOrDefault(s => s.Code.ToLower() == code.ToLower())?.Members;
        }

        public SupplyChainGroup GetGroupForCode(string code)
        {
            // Uses only the first two characters, so code needs at least two characters or
            // Substring throws.
            return Get().FirstOrDefault(s => s.Code.ToLower() == code.Substring(0, 2).ToLower());
        }
    }
}
