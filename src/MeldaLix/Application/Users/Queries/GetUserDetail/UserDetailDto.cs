/*
 * Extends the user list item with phone, picture URL and manager id for the detail view.
 */
using MeldaLix.Application.Users.Queries.GetUsers;

namespace MeldaLix.Application.Users.Queries.GetUserDetail;

public class UserDetailDto : UserListItemDto
{
    public string? Phone { get; init; }
    public string? ProfilePictureUrl { get; init; }
    public Guid? ManagerId { get; init; }
}
