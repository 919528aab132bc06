// Stand-in for the CAD host program's plug-in API (namespace TFlex), which can't be had here.
// It holds only what the plug-in uses: the two base classes through which the host loads and
// disposes a plug-in, and one placeholder type in each namespace that the plug-in imports, so
// that those namespaces exist for the compiler. The host's own work is not rebuilt.
using System;

namespace TFlex
{
	public abstract class PluginFactory
	{
		public abstract Plugin CreateInstance();

		public abstract Guid ID { get; }

		public abstract string Name { get; }
	}

	public abstract class Plugin : IDisposable
	{
		protected Plugin(PluginFactory factory)
		{
		}

		public virtual void Dispose()
		{
		}
	}
}

namespace TFlex.ComponentModel { internal class Placeholder { } }
namespace TFlex.Configuration { internal class Placeholder { } }
namespace TFlex.DesignParts { internal class Placeholder { } }
namespace TFlex.Math { internal class Placeholder { } }
namespace TFlex.Model { internal class Placeholder { } }
namespace TFlex.Model.Data { internal class Placeholder { } }
namespace TFlex.Model.Macro3D { internal class Placeholder { } }
namespace TFlex.Model.Direct { internal class Placeholder { } }
namespace TFlex.Model.Direct.Edges { internal class Placeholder { } }
namespace TFlex.Model.Direct.Faces { internal class Placeholder { } }
namespace TFlex.Tables { internal class Placeholder { } }
namespace TFlex.UI { internal class Placeholder { } }
namespace TFlex.UI.Views.Manufacturing { internal class Placeholder { } }
namespace TFlex.Utils { internal class Placeholder { } }
namespace TFlex.ZMotionAnalysis { internal class Placeholder { } }
