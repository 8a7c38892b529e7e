/*
 * Gives typed access to the inputs of a standard_surface shader node. Each property reads or
 * writes one named input through the base node's GetValue and SetValue, which keep inputs in a map
 * keyed by the exact input name. A getter returns null when the input is unset, because it uses an
 * as cast. A setter given null removes the input, so it is not written to the XML. Assigning again
 * replaces the stored input rather than adding a second one.
 */
using LANLETRA.ProRender.MaterialX.Values;

namespace LANLETRA.ProRender.MaterialX.Nodes
{
    /// <summary>
    /// standard_surface node
    /// </summary>
    internal class MaterialXStandardSurface : MaterialXSurfaceShader
    {
        /// <summary>
        /// Stored under "base"; the string must match the input name exactly, since the map lookup
        /// is case-sensitive.
        /// </summary>
        public MaterialXFloat Base
        {
            get { return GetValue("base") as MaterialXFloat; }
            set { SetValue("base", value); }
        }

        /// <summary>
        /// Colour inputs use MaterialXColor3, while their weights, such as Base, are separate float
        /// inputs.
        /// </summary>
        public MaterialXColor3 BaseColor
        {
            get { return GetValue("base_color") as MaterialXColor3; }
            set { SetValue("base_color", value); }
        }

        /// <summary>
        /// Unset inputs are simply left out of the written node.
        /// </summary>
        public MaterialXFloat Metalness
        {
            get { return GetValue("metalness") as MaterialXFloat; }
            set { SetValue("metalness", value); }
        }

        public MaterialXFloat DiffuseRoughness
        {
            get { return GetValue("diffuse_roughness") as MaterialXFloat; }
            set { SetValue("diffuse_roughness", value); }
        }

        /// <summary>
        /// Specular roughness and diffuse roughness are distinct inputs with their own names.
        /// </summary>
        public MaterialXFloat SpecularRoughness
        {
            get { return GetValue("specular_roughness") as MaterialXFloat; }
            set { SetValue("specular_roughness", value); }
        }

        public MaterialXFloat SpecularAnisotropy
        {
            get { return GetValue("specular_anisotropy") as MaterialXFloat; }
            set { SetValue("specular_anisotropy", value); }
        }

        public MaterialXFloat SpecularRotation
        {
            get { return GetValue("specular_rotation") as MaterialXFloat; }
            set { SetValue("specular_rotation", value); }
        }

        /// <summary>
        /// Transmission is a single float weight, while TransmissionColor holds the tint.
        /// </summary>
        public MaterialXFloat Transmission
        {
            get { return GetValue("transmission") as MaterialXFloat; }
            set { SetValue("transmission", value); }
        }

        public MaterialXColor3 TransmissionColor
        {
            get { return GetValue("transmission_color") as MaterialXColor3; }
            set { SetValue("transmission_color", value); }
        }

        /// <summary>
        /// Opacity is typed as a colour, not a float, so it holds a value for each channel.
        /// </summary>
        public MaterialXColor3 Opacity
        {
            get { return GetValue("opacity") as MaterialXColor3; }
            set { SetValue("opacity", value); }
        }

        /// <summary>
        /// A null value removes "specular" from the inputs instead of storing a null entry.
        /// </summary>
        public MaterialXFloat Specular
        {
            get { return GetValue("specular") as MaterialXFloat; }
            set { SetValue("specular", value); }
        }

        public MaterialXColor3 SpecularColor
        {
            get { return GetValue("specular_color") as MaterialXColor3; }
            set { SetValue("specular_color", value); }
        }

        public MaterialXFloat Sheen
        {
            get { return GetValue("sheen") as MaterialXFloat; }
            set { SetValue("sheen", value); }
        }

        public MaterialXColor3 SheenColor
        {
            get { return GetValue("sheen_color") as MaterialXColor3; }
            set { SetValue("sheen_color", value); }
        }

        public MaterialXFloat SheenRoughness
        {
            get { return GetValue("sheen_roughness") as MaterialXFloat; }
            set { SetValue("sheen_roughness", value); }
        }

        /// <summary>
        /// Coat, like the other weights, is stored as a float input under its own name.
        /// </summary>
        public MaterialXFloat Coat
        {
            get { return GetValue("coat") as MaterialXFloat; }
            set { SetValue("coat", value); }
        }

        public MaterialXColor3 CoatColor
        {
            get { return GetValue("coat_color") as MaterialXColor3; }
            set { SetValue("coat_color", value); }
        }

        public MaterialXFloat CoatRoughness
        {
            get { return GetValue("coat_roughness") as MaterialXFloat; }
            set { SetValue("coat_roughness", value); }
        }

        /// <summary>
        /// The coat normal is a vector3 input, separate from the main Normal input below.
        /// </summary>
        public MaterialXVector3 CoatNormal
        {
            get { return GetValue("coat_normal") as MaterialXVector3; }
            set { SetValue("coat_normal", value); }
        }

        /// <summary>
        /// The input name "specular_IOR" has uppercase letters; the map lookup is case-sensitive,
        /// so this exact spelling is needed.
        /// </summary>
        public MaterialXFloat SpecularIOR
        {
            get { return GetValue("specular_IOR") as MaterialXFloat; }
            set { SetValue("specular_IOR", value); }
        }

        /// <summary>
        /// Written through MaterialXBoolean, which emits lowercase "true" or "false".
        /// </summary>
        public MaterialXBoolean ThinWalled
        {
            get { return GetValue("thin_walled") as MaterialXBoolean; }
            set { SetValue("thin_walled", value); }
        }

        public MaterialXFloat Subsurface
        {
            get { return GetValue("subsurface") as MaterialXFloat; }
            set { SetValue("subsurface", value); }
        }

        public MaterialXColor3 SubsurfaceColor
        {
            get { return GetValue("subsurface_color") as MaterialXColor3; }
            set { SetValue("subsurface_color", value); }
        }

        /// <summary>
        /// The subsurface radius is typed here as a single float, not a colour.
        /// </summary>
        public MaterialXFloat SubsurfaceRadius
        {
            get { return GetValue("subsurface_radius") as MaterialXFloat; }
            set { SetValue("subsurface_radius", value); }
        }

        public MaterialXFloat SubsurfaceAnisotropy
        {
            get { return GetValue("subsurface_anisotropy") as MaterialXFloat; }
            set { SetValue("subsurface_anisotropy", value); }
        }

        public MaterialXFloat Emission
        {
            get { return GetValue("emission") as MaterialXFloat; }
            set { SetValue("emission", value); }
        }

        /// <summary>
        /// The emission weight is the float Emission input, and this is its colour.
        /// </summary>
        public MaterialXColor3 EmissionColor
        {
            get { return GetValue("emission_color") as MaterialXColor3; }
            set { SetValue("emission_color", value); }
        }

        /// <summary>
        /// The getter returns null unless a MaterialXVector3 was stored under "normal".
        /// </summary>
        public MaterialXVector3 Normal
        {
            get { return GetValue("normal") as MaterialXVector3; }
            set { SetValue("normal", value); }
        }

        /// <summary>
        /// MaterialXStandardSurface constructor
        /// </summary>
        /// <param name="container">Node container.</param>
        /// <param name="name">Node name.</param>
        public MaterialXStandardSurface(IMaterialXNodesContainer container, string name) :
            base(container, "standard_surface", name)
        {
        }
    }
}
