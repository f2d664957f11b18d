namespace MeldaLix.Application.Common.Interfaces;

/// <summary>The signed-in caller, read from the access token's claims.</summary>
public interface IUser
{
    string? Id { get; }
}
