// Stand-in for Unity's AssetBundle and AssetBundleCreateRequest (UnityEngine): no bundle ever loads.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        // No bundle files exist for the stand-in: null, as Unity returns for a file it cannot load.
        public static AssetBundle LoadFromFile(string path)
        {
            return null;
        }

        // A request that is already done, with no bundle.
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest()
        {
            isDone = true;
        }
    }
}
