using System.Runtime.CompilerServices;

// The GUI start (Zalmelia) and its control layer (ZalmeliaControls) use RalbeVel's resources and settings.
[assembly: InternalsVisibleTo("Zalmelia")]
[assembly: InternalsVisibleTo("ZalmeliaControls")]
