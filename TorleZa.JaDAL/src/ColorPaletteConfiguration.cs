/*
 * Maps the ColorPalette entity: ColorPaletteId is the key, and Name is required, limited to 50
 * characters and unique through IDX_ColorName.
 */
using System;

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class ColorPaletteConfiguration : EntityTypeConfiguration<ColorPalette>
    {
        public ColorPaletteConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.ColorPaletteId);

            // Properties
            this.Property(x => x.Name).IsRequired().HasMaxLength(50).
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IDX_ColorName", 1) { IsUnique = true }));
            // Only required-ness is set; the column type follows EF conventions for Color's CLR
            // type.
            this.Property(x => x.Color).IsRequired();

        }
    }
}
