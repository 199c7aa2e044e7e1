/*
 * Asset kinds stored as one byte each, with the values placed in separated numeric ranges and gaps
 * left between the groups.
 */
namespace WorldBuilder.AssetManagment
{
    public enum AssetTypes : byte
    {
        Undefined = 0x00,
        Empty = 0x01,
        Light = 0x02,
        TextObject = 0x03,
        TriggerZone = 0x04,
        SnapField = 0x05,
        Button = 0x06,


        /// <summary>
        /// The values jump from 0x06 to 0x0A, leaving 0x07 to 0x09 unused.
        /// </summary>
        Model3d = 0x0A,
        Avatar = 0x0B,
        Prototype = 0x0C,
        
        Image = 0x32,
        Text = 0x33,
        Audio = 0x34,
        Video = 0x35,
        Script = 0x36,
        ImageSequence = 0x37,
        
        Material = 0x50,
        
        SkyBox = 0x78,
        Texture = 0x79,
        Animation = 0x7A
    }
}
