/*
 * Fixed absolute file and folder paths kept as compile-time constants; because they are const,
 * callers in other assemblies keep the value they were built with until rebuilt.
 */
using WeldingCommon.Utils;

namespace WeldingCommon.Settings
{
    public class SystemParamPath
    {
        public const string SCANNER_FIELD_IMAGE_FILE_PATH = @"D:\TELVINIXConfig\TELVINIX_PrismaticScanner\_vision\FieldScanImage\Default\DefaultFieldScanImage.Jpeg";
        public const string WORK_RECIPE_FILE = @"D:\TELVINIXConfig\TELVINIX_PrismaticScanner\_config_recipe\recipe#1\TeachingEditor.json";
        public const string CELL_HISTORY_FOLDER = @"D:\TELVINIXConfig\CellHistory";
        public const string RECIPE_HISTORY_FOLDER = @"D:\TELVINIXConfig\RecipeHistory";
        public const string RESOURCE_FOLDER = @"D:\TELVINIXConfig\TELVINIX_PrismaticGun\External\Resource";
    }
}
