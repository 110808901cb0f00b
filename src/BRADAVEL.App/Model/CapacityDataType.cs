namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Describes the volume data displayed in the tooling section cards.<br/>
    /// This list is modifiable with new elements, but their serialization
    /// values should never change as this might break the system while
    /// trying to load an old file.<br/>
    /// When this list is modified, questionnaire xml must be updated
    /// </summary>
    public enum CapacityDataType
    {
        /// <summary>
        /// The numbers are fixed explicitly and there is no string converter, so the number is what
        /// gets stored. New members must take new numbers after 5, and existing ones must keep
        /// theirs.
        /// </summary>
        StorageVolumePositive = 0,
        StorageVolumeNegative = 1,
        StorageVolumeDry = 2,
        TransportVolumeRefrigerated = 3,
        TransportVolumeNonRefrigerated = 4,
        StorageVolumeCoolantPack = 5,
    }
}
