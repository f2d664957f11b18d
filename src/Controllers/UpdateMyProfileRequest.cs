namespace MeldaLix.Api.Controllers;

// Body cho endpoint cap nhat profile/password cua tai khoan dang dang nhap
public record UpdateMyProfileRequest(
    string UserName,
    string Email,
    string? ProfilePictureUrl,
    string? NewPassword,
    string? Phone = null);
