/*
 * Shape of one entry in the authentication provider list; AccessControlClient matches on Name,
 * Active, IsExternal and ProviderType.
 */
namespace ScaAppClient.ServiceClients.AccessControl;

public class AuthenticationProvider
{
    public int Id { get; set; } 
    public string Name { get; set; } 
    public bool Active { get; set; } 
    public int? ProviderId { get; set; } 
    public bool IsExternal { get; set; } 
    public string ProviderType { get; set; } 
}
