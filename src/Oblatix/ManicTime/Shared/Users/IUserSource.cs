namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Where a user comes from: the type of account and its key.
/// </summary>
public interface IUserSource
{
    string UserType { get; }
    string UserKey { get; }
}
