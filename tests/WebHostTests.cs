/*
 * Checks that the host fixture's web server answers a GET on /ping with 200 OK.
 */
namespace DesktopServices.Tests;

[Collection("host")]
public class WebHostTests(HostFixture host)
{
  [Fact]
  public async Task Ping_answers_ok()
  {
    var response = await host.Client.GetAsync("/ping");
    Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
  }
}
