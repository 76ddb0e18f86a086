/*
 * Declares a labelled compartment in a tree that holds child compartments and the components
 * inside it.
 */
using System.Collections.Generic;

namespace quadaRa.Core.Services.SmartHome
{
    public interface ICompartment
    {
        string Id { get; set; }
        string Label { get; set; }
        IEnumerable<ICompartment> Compartments { get; set; }
        IEnumerable<IComponent> Components { get; set; }
    }
}
