/*
 * The other part of the partial Resource class: the resource manager that every Resource.*
 * property reads through, over Resource.resx embedded in this assembly.
 */
namespace NinjaTrader.Custom {
    public partial class Resource {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("NinjaTrader.Custom.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
