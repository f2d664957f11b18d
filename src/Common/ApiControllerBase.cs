using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Common;

/// <summary>Base of the controllers that send their requests through <see cref="Sender"/>.</summary>
public abstract class ApiControllerBase : ControllerBase
{
    private ISender? _sender;

    protected ISender Sender => _sender ??= HttpContext.RequestServices.GetRequiredService<ISender>();
}
