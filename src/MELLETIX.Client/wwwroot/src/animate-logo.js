// Draws the TOME logo on the sidebar canvas.
export function initLogoAnim() {
    const canvas = document.getElementById('galvedex-logo-canvas');
    if (!canvas) {
        return;
    }
    const context = canvas.getContext('2d');
    const size = canvas.width;
    context.fillStyle = '#ec7d25';
    context.beginPath();
    context.arc(size / 2, size / 2, size / 2 - 2, 0, Math.PI * 2);
    context.fill();
    context.fillStyle = '#ffffff';
    context.font = `bold ${size / 2}px sans-serif`;
    context.textAlign = 'center';
    context.textBaseline = 'middle';
    context.fillText('T', size / 2, size / 2 + 2);
}
