/// <summary>
/// Two mode enums: InteractionMode at global scope and InputType in Assets.Code.Camera.
/// </summary>
internal enum InteractionMode
{
    None,
    Pan,
    Field
}

namespace Assets.Code.Camera
{
    internal enum InputType
    {
        None,
        Disabled,
        ForceField,
        RaySelect,
        ValueChange,
        Camera,
        PlaceAtom
    }
}
