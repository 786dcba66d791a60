// Namespaces that src imports and uses nothing from: declared here so their using directives resolve.
namespace Common { }
namespace FlightSimulator.Instruments { }
namespace UsefulFunctions { }
namespace UsefulFunctions.DataHolders { }
