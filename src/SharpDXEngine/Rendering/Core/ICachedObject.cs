namespace Torrarex.SharpDXEngine.Rendering.Core
{
    /// <summary>
    /// Represents an cached object.
    /// This could be used by a wide variety of classes that use a dirty system to determine whether or not data needs to be refreshed/ re-created when updating, setting, drawing, etc.
    /// Previously we were just duplicating this property code over and over again for each class that needed it, but we'd much rather have them just implement this interface and not have to duplicate code over and over!.
    /// </summary>
    internal interface ICachedObject
    {
       bool Dirty { get; set; }
    }
}
