namespace Speckle.Desktop.Services.Accounts;

/// <summary>
/// The answer to the apiTokenCreate mutation: data.apiTokenCreate is the new token.
/// </summary>
public class ApiTokenCreateResponse
{
  public ApiTokenCreateResponseData? data { get; set; }
}

public class ApiTokenCreateResponseData
{
  public string? apiTokenCreate { get; set; }
}
