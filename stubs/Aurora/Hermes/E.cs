// Stand-in for the host-side error-code helper (Hermes.E): composes an error code from its parts.
namespace Hermes
{
    public static class E
    {
        /// <summary>The composite code: the sum of the base, category and detail codes.</summary>
        public static int C(int baseCode, int categoryCode, int detailCode) => baseCode + categoryCode + detailCode;
    }
}
