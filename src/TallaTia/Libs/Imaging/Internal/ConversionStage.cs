/*
 * Labels a conversion stage: header reading or encoding.
 */
namespace TallaTia.Libs.Imaging.Internal;

internal enum ConversionStage
{
    Header,
    Encode
}
