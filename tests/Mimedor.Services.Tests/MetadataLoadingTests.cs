/*
 * Checks that a package saved through the persistence layer loads into the linked metadata model.
 * TestSolution writes a solution whose package the callback fills with a stereotype definition,
 * three elements, a typed attribute and an association. The metadata provider then reads that
 * solution for the designer and the Domain name. The assertions check that references between
 * elements are resolved to the same object instances rather than to copies.
 */
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.Metadata.Models;
using Xunit;
using IconType = Mimedor.BralaVo.Common.Types.IconType;
using StereotypePropertyControlType = Mimedor.BralaVo.Agent.Persistence.Model.Common.StereotypePropertyControlType;
using StereotypePropertyOptionsSource = Mimedor.BralaVo.Agent.Persistence.Model.Common.StereotypePropertyOptionsSource;

namespace Mimedor.Services.Tests;

public class MetadataLoadingTests
{
    [Fact]
    public void A_saved_package_loads_into_the_metadata_model()
    {
        // Declared outside the callback so that it can assign them.
        ElementPersistable customer = null, order = null, text = null;
        var (solution, application) = TestSolution.Create(package =>
        {
            package.StereotypeDefinitions.Add(new StereotypeDefinitionPersistable
            {
                Id = "table-def", Name = "Table", PackageId = package.Id, TargetTypes = [], TargetReferenceTypes = [],
                Icon = new IconModelPersistable { Type = IconType.FontAwesome, Source = "table" },
                Properties = [new StereotypePropertyDefinitionPersistable { Id = "table-name", Name = "Name", ControlType = StereotypePropertyControlType.TextBox, OptionsSource = StereotypePropertyOptionsSource.NotApplicable }]
            });
            // A type-definition element named string, which the attribute's type reference points
            // to.
            text = ElementPersistable.Create("Type-Definition", "type-definition", "string", null);
            customer = ElementPersistable.Create("Class", "class", "Customer", null);
            customer.Stereotypes.Add(new StereotypePersistable
            {
                DefinitionId = "table-def", Name = "Table", DefinitionPackageId = package.Id,
                Properties = [new StereotypePropertyPersistable { DefinitionId = "table-name", Name = "Name", Value = "Customers" }]
            });
            var name = ElementPersistable.Create("Attribute", "attribute", "Name", customer.Id);
            // The nullable flag on the reference should come back as IsNullable on the loaded type
            // reference.
            name.TypeReference = TypeReferencePersistable.Create(text.Id, isNullable: true);
            customer.AddElement(name);
            order = ElementPersistable.Create("Class", "class", "Order", null);
            foreach (var element in new[] { text, customer, order })
            {
                package.AddElement(element);
            }

            package.Associations.Add(new AssociationPersistable
            {
                Id = "placed-by", AssociationType = "Association", AssociationTypeId = "association",
                SourceEnd = new AssociationEndPersistable { SpecializationType = "Source End", SpecializationTypeId = "source-end", TypeReference = TypeReferencePersistable.Create(customer.Id) },
                TargetEnd = new AssociationEndPersistable { Name = "Orders", SpecializationType = "Target End", SpecializationTypeId = "target-end", TypeReference = TypeReferencePersistable.Create(order.Id, isCollection: true) }
            });
        });

        // The provider reads the solution through a context that always returns it, for the
        // designer id and name that TestSolution wrote.
        using var provider = new VelsaNorMetadataProvider(new StaticSolutionContext(solution), TestSolution.DesignerId, "Domain");

        // GetMetadata returns child elements as well as top-level ones, so the attribute Name is a
        // key too; duplicate names would make ToDictionary throw.
        var elements = provider.GetMetadata<IElement>(application.Id).ToDictionary(x => x.Name);
        Assert.Equal(new[] { "Customer", "Name", "Order", "string" }, elements.Keys);
        // The one package is named Shop.Domain, the name TestSolution gave it.
        Assert.Equal("Shop.Domain", Assert.Single(provider.GetMetadata<IPackage>(application.Id)).Name);

        var attribute = Assert.Single(elements["Customer"].ChildElements);
        Assert.Same(elements["Customer"], attribute.ParentElement);
        // Assert.Same shows that the type reference resolves to the very element instance found in
        // the list.
        Assert.Same(elements["string"], attribute.TypeReference.Element);
        Assert.True(attribute.TypeReference.IsNullable);

        var stereotype = Assert.Single(elements["Customer"].Stereotypes);
        Assert.Equal("Table", stereotype.Definition.Name);
        // The property is looked up by its name, Name, not by its definition id table-name.
        Assert.Equal("Customers", ((IStereotypeProperty<string>)stereotype.GetProperty("Name")).Value);

        var association = Assert.Single(provider.GetMetadata<IAssociation>(application.Id));
        Assert.Same(elements["Customer"], association.SourceEnd.TypeReference.Element);
        Assert.Same(elements["Order"], association.TargetEnd.TypeReference.Element);
        Assert.True(association.TargetEnd.TypeReference.IsCollection);
        // Each end's parent is the element at the other end: the target end belongs to Customer
        // and the source end to Order.
        Assert.Same(elements["Customer"], association.TargetEnd.ParentElement);
        Assert.Same(elements["Order"], association.SourceEnd.ParentElement);
        // The association is owned by its source type, Customer.
        Assert.Same(association, Assert.Single(elements["Customer"].OwnedAssociations));
        // From Customer, the associated element is the target end, so it carries that end's name,
        // Orders.
        Assert.Equal("Orders", elements["Customer"].AssociatedElements.Single(x => x.Association == association).Name);
    }
}
