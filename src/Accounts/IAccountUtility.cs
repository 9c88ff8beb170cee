/*
 * Declares account setup from an access code and server URL, plus challenge generation.
 */
using Speckle.Sdk.Credentials;

namespace Speckle.Desktop.Services.Accounts;

public interface IAccountUtility
{
  Task CreateAccountFromAccessCode(string accessCode, Uri serverUrl);
  string GenerateChallenge();
}
