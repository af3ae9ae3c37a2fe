/*
 * One layer of a CloudLayers asset.
 */
using System;

namespace JaldeTro
{
    [Serializable]
    public class CloudLayerData
    {
    }
}
