namespace Oblatix.ManicTime.Shared.Mediator;

/// <summary>
/// Marks a request that is answered with a <typeparamref name="TResponse"/>.
/// </summary>
public interface IRequest<TResponse>
{
}
