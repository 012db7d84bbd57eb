
/*
 * Computes a string's hash and tests a string with IsValidHash.
 */
namespace MiroNor.Authorization.Common {
    public interface IHashingAlgorithm {
        bool IsValidHash(string input);

        string ComputeHash(string input);
    }
}
