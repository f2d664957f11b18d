namespace MeldaLix.Application.BillingProjection.Common;

/// <summary>The request's execution context as the billing screens take it; the billing review controller asks for it.</summary>
public interface IExecutionContextAccessor
{
}

public class ExecutionContextAccessor : IExecutionContextAccessor
{
}
