using System;
using Mimedor.Templates;

namespace Mimedor.Registrations;

public interface IDecoratorRegistry
{
    /// <summary>
    /// Creates a decorator for each registered template of type TTemplate.
    /// </summary>
    void RegisterDecorator<TTemplate, TDecorator>(string decoratorId, Func<TTemplate, TDecorator> createDecorator)
        where TTemplate : IHasDecorators<TDecorator>
        where TDecorator : ITemplateDecorator;
}
