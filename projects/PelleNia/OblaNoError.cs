/*
 * Declares the public OblaNoError class with an empty parameterless constructor.
 */
namespace PelleNia;

public class OblaNoError {
    public OblaNoError() {
    }
}
